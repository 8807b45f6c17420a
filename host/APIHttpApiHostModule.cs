/*
 * Registers the host's storage: an EF Core context on SQLite from the Default connection string, a
 * generic EF Core repository for every entity type, and a Redis distributed cache.
 */
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Modularity;

namespace QuaviNia.XTime.DouYin.API;

[DependsOn(typeof(APIApplicationModule))]
public class APIHttpApiHostModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddDbContext<APIDbContext>((serviceProvider, options) =>
            options.UseSqlite(serviceProvider.GetRequiredService<IConfiguration>().GetConnectionString("Default")));
        // Repositories take DbContext, and resolving it to the scoped APIDbContext hands them the
        // instance the unit-of-work filter commits.
        context.Services.AddScoped<DbContext>(serviceProvider => serviceProvider.GetRequiredService<APIDbContext>());
        context.Services.AddTransient(typeof(IRepository<,>), typeof(EfCoreRepository<,>));
        context.Services.AddStackExchangeRedisCache(options => options.Configuration = context.Services.GetConfiguration()["Redis:Configuration"]);
    }
}
