// Stand-in for Volo.Abp.Identity (not served): users, roles and the user manager, stored through the
// EF Core repositories.
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;

namespace Volo.Abp.Identity;

public class IdentityUser
{
    public IdentityUser(Guid id, string userName, string email, Guid? tenantId)
    {
        Id = id;
        UserName = userName;
        Email = email;
        TenantId = tenantId;
    }

    public Guid Id { get; private set; }

    public string UserName { get; private set; }

    public string Email { get; private set; }

    public Guid? TenantId { get; private set; }

    public string? Name { get; set; }

    public ExtraPropertyDictionary ExtraProperties { get; private set; } = new();

    public List<Guid> RoleIds { get; private set; } = new();

    /// <summary>
    /// Keeps duplicate ids; ABP skips a role already held.
    /// </summary>
    public void AddRole(Guid roleId)
    {
        RoleIds.Add(roleId);
    }
}

public class IdentityRole
{
    public Guid Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public bool IsDefault { get; set; }

    public bool IsPublic { get; set; }
}

public interface IIdentityRoleRepository : IRepository<IdentityRole, Guid>
{
}

public class EfCoreIdentityRoleRepository : EfCoreRepository<IdentityRole, Guid>, IIdentityRoleRepository
{
    public EfCoreIdentityRoleRepository(DbContext dbContext) : base(dbContext)
    {
    }
}

public class IdentityUserManager : ITransientDependency
{
    private readonly IRepository<IdentityUser, Guid> _userRepository;

    public IdentityUserManager(IRepository<IdentityUser, Guid> userRepository)
    {
        _userRepository = userRepository;
    }

    /// <summary>
    /// Gives null for an unknown id; ABP throws.
    /// </summary>
    public Task<IdentityUser?> GetByIdAsync(Guid id)
    {
        return _userRepository.FirstOrDefaultAsync(user => user.Id == id);
    }

    /// <summary>
    /// Saves at once and always succeeds; ABP validates the user first.
    /// </summary>
    public async Task<IdentityResult> CreateAsync(IdentityUser user)
    {
        await _userRepository.InsertAsync(user, true);
        return IdentityResult.Success;
    }
}
