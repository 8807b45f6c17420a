/*
 * Entities for login providers and invitation links, plus a login provider repository that adds
 * nothing to the generic EF Core one and works on the shared scoped DbContext.
 */
using Microsoft.EntityFrameworkCore;
using QuaviNia.XTime.Site.Enum.User;
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Site.User;

/// <summary>
/// A user's platform account under one application client.
/// </summary>
public class UserLoginProviders
{
    public Guid Id { get; set; }

    public Guid UserId { get; set; }

    public Guid ApplicationClientId { get; set; }

    public string OpenId { get; set; } = string.Empty;

    /// <summary>
    /// Nullable: the lookup by union id alone skips null or empty values, while the three-key
    /// lookup treats null as equal to null.
    /// </summary>
    public string? UnionId { get; set; }

    public LoginProviderStatus Status { get; set; }
}

/// <summary>
/// The user that InviterUserId invited.
/// </summary>
public class UserRelationships
{
    public Guid Id { get; set; }

    public Guid UserId { get; set; }

    public Guid InviterUserId { get; set; }
}

public interface IUserLoginProvidersRepository : IRepository<UserLoginProviders, Guid>
{
}

public class EfCoreUserLoginProvidersRepository : EfCoreRepository<UserLoginProviders, Guid>, IUserLoginProvidersRepository
{
    public EfCoreUserLoginProvidersRepository(DbContext dbContext) : base(dbContext)
    {
    }
}
