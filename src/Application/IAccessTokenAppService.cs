/*
 * Contract behind the access-token GET route; its result may be null.
 */
using QuaviNia.XTime.DouYin.API.Cache.Dtos;

namespace QuaviNia.XTime.DouYin.API.Application;

public interface IAccessTokenAppService
{
    Task<AccessTokenCacheItem?> GetAccessTokenAsync(string appId, string appSecret, CancellationToken cancellationToken = default);
}
