// Stand-in for Volo.Abp.Ddd.Application (not served): the application service base and its module.
using Volo.Abp.DependencyInjection;
using Volo.Abp.Guids;
using Volo.Abp.Modularity;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Users;

namespace Volo.Abp.Application
{
    public class AbpDddApplicationModule : AbpModule
    {
    }
}

namespace Volo.Abp.Application.Services
{
    /// <summary>
    /// Without Autofac there is no property injection, so the ambient services are plain instances.
    /// </summary>
    public abstract class ApplicationService : ITransientDependency
    {
        protected Type? LocalizationResource { get; set; }

        protected Type? ObjectMapperContext { get; set; }

        protected ICurrentUser CurrentUser { get; } = new CurrentUser();

        protected ICurrentTenant CurrentTenant { get; } = new CurrentTenant();

        protected IGuidGenerator GuidGenerator { get; } = new SimpleGuidGenerator();
    }
}
