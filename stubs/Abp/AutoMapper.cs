// Stand-in for Volo.Abp.AutoMapper (not served): builds AutoMapper's configuration from the profiles of
// the added assemblies at application start, and asserts it valid where asked.
using System.Reflection;
using AutoMapper;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Volo.Abp.Modularity;

namespace Volo.Abp.AutoMapper;

public class AbpAutoMapperOptions
{
    public List<(Assembly Assembly, bool Validate)> Maps { get; } = new();

    public void AddMaps<TModule>(bool validate = false)
    {
        Maps.Add((typeof(TModule).Assembly, validate));
    }
}

public class AbpAutoMapperModule : AbpModule
{
    public override void OnApplicationInitialization(ApplicationInitializationContext context)
    {
        foreach (var (assembly, validate) in context.ServiceProvider.GetRequiredService<IOptions<AbpAutoMapperOptions>>().Value.Maps)
        {
            var configuration = new MapperConfiguration(expression => expression.AddMaps(assembly));
            if (validate)
            {
                configuration.AssertConfigurationIsValid();
            }
        }
    }
}

public static class AbpAutoMapperServiceCollectionExtensions
{
    /// <summary>
    /// Nothing maps objects yet, so no object mapper is registered.
    /// </summary>
    public static IServiceCollection AddAutoMapperObjectMapper<TContext>(this IServiceCollection services) => services;
}
