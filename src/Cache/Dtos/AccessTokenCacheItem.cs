/*
 * An access token with its expiry; the parameterless constructor lets JSON deserialization fill
 * the settable properties.
 */
namespace QuaviNia.XTime.DouYin.API.Cache.Dtos;

public class AccessTokenCacheItem
{
    public AccessTokenCacheItem()
    {
    }

    public AccessTokenCacheItem(string accessToken, DateTime expiresTime)
    {
        AccessToken = accessToken;
        ExpiresTime = expiresTime;
    }

    public string? AccessToken { get; set; }

    public DateTime? ExpiresTime { get; set; }
}
