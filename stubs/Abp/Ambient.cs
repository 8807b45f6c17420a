// Stand-in for the ambient services of ABP's Volo.Abp.Users, .MultiTenancy, .Guids, .Data and .Uow
// packages (not served). No sign-in server is rebuilt: the user is the NameIdentifier claim of
// Thread.CurrentPrincipal, and the tenant is always the host (null).
using System.Security.Claims;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Users
{
    public interface ICurrentUser
    {
        Guid? Id { get; }
    }

    public class CurrentUser : ICurrentUser
    {
        public Guid? Id => Guid.TryParse((Thread.CurrentPrincipal as ClaimsPrincipal)?.FindFirst(ClaimTypes.NameIdentifier)?.Value, out var id) ? id : null;
    }
}

namespace Volo.Abp.MultiTenancy
{
    public interface IMultiTenant
    {
    }

    public interface ICurrentTenant
    {
        Guid? Id { get; }
    }

    public class CurrentTenant : ICurrentTenant
    {
        public Guid? Id => null;
    }
}

namespace Volo.Abp.Guids
{
    public interface IGuidGenerator
    {
        Guid Create();
    }

    public class SimpleGuidGenerator : IGuidGenerator
    {
        public Guid Create() => Guid.NewGuid();
    }
}

namespace Volo.Abp.Data
{
    public interface IDataFilter
    {
        IDisposable Disable<TFilter>() where TFilter : class;
    }

    /// <summary>
    /// No filters exist while the tenant is null, so disabling one changes nothing.
    /// </summary>
    public class DataFilter : IDataFilter, ISingletonDependency
    {
        public IDisposable Disable<TFilter>() where TFilter : class => NullDisposable.Instance;
    }

    public class ExtraPropertyDictionary : Dictionary<string, object?>
    {
    }
}

namespace Volo.Abp.Uow
{
    /// <summary>
    /// The attribute only: the host's endpoint filter is the unit of work.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class)]
    public class UnitOfWorkAttribute : Attribute
    {
    }
}
