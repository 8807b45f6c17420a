/*
 * Looks up and adds users' platform login records through the login provider repository. A record
 * is found either by client, open id and union id together, or by union id alone under any client,
 * so an account already known under one client can be found from another.
 */
using QuaviNia.XTime.Site.Enum.User;
using Volo.Abp.DependencyInjection;

namespace QuaviNia.XTime.Site.User.Manager;

public class UserLoginProvidersManager : ITransientDependency
{
    private readonly IUserLoginProvidersRepository _userLoginProvidersRepository;

    public UserLoginProvidersManager(IUserLoginProvidersRepository userLoginProvidersRepository)
    {
        _userLoginProvidersRepository = userLoginProvidersRepository;
    }

    public Task<UserLoginProviders?> SelectAsync(Guid applicationClientId, string openId, string? unionId)
    {
        // Union id is compared as given, so a null unionId matches only rows whose UnionId is
        // null.
        return _userLoginProvidersRepository.FirstOrDefaultAsync(x => x.ApplicationClientId == applicationClientId && x.OpenId == openId && x.UnionId == unionId);
    }

    /// <summary>
    /// A provider of any client with that unionId; none for an empty unionId.
    /// </summary>
    public async Task<UserLoginProviders?> SelectAsync(string? unionId)
    {
        // With several matching rows, the first one the database returns is used, in no set order.
        return string.IsNullOrEmpty(unionId) ? null : await _userLoginProvidersRepository.FirstOrDefaultAsync(x => x.UnionId == unionId);
    }

    /// <summary>
    /// Inserts without saving: the unit of work saves it.
    /// </summary>
    public Task<UserLoginProviders> CreateAsync(Guid userId, Guid applicationClientId, string openId, string? unionId, LoginProviderStatus status)
    {
        return _userLoginProvidersRepository.InsertAsync(new UserLoginProviders
        {
            Id = Guid.NewGuid(),
            UserId = userId,
            ApplicationClientId = applicationClientId,
            OpenId = openId,
            UnionId = unionId,
            Status = status,
        });
    }
}
