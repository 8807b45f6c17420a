/*
 * Registers the module's services: the AutoMapper object mapper, a singleton distributed-lock
 * factory, a transient Douyin client factory and the standard HttpClient factory, then adds the
 * AutoMapper profiles from this module's assembly.
 */
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Application;
using Volo.Abp.AutoMapper;
using Volo.Abp.Modularity;
using QuaviNia.XTime.Site;
using QuaviNia.XTime.DouYin.API.DistributedLock;
using QuaviNia.XTime.DouYin.API.DistributedLock.Implements;
using QuaviNia.XTime.DouYin.API.Services.HttpClients;
using QuaviNia.XTime.DouYin.API.Services.HttpClients.Implements;

namespace QuaviNia.XTime.DouYin.API;

[DependsOn(
    typeof(APIDomainModule),
    typeof(APIApplicationContractsModule),
    typeof(AbpDddApplicationModule),
    typeof(AbpAutoMapperModule),
    typeof(SiteApplicationModule)
    )]
public class APIApplicationModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddAutoMapperObjectMapper<APIApplicationModule>();
        // As a singleton, one lock factory instance is shared by every caller for the
        // application's lifetime.
        context.Services.AddSingleton<IDistributedLockFactory, DistributedLockFactory>();
        context.Services.AddTransient<IClientFactory, ClientFactory>();
        context.Services.AddHttpClient();
        Configure<AbpAutoMapperOptions>(options =>
        {
            // With validate: true, ABP checks the mapping configuration of these profiles, so a
            // broken map shows up when the mapper is configured rather than at first use.
            options.AddMaps<APIApplicationModule>(validate: true);
        });
    }
}
