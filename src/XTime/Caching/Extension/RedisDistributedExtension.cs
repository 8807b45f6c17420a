/*
 * Interface and transient implementation that pass each call straight to IDistributedCache under
 * the caller's key, adding no prefix of their own; entry options such as expiry are handed through
 * unchanged.
 */
using Microsoft.Extensions.Caching.Distributed;
using QuaviNia.XTime.Helper;
using Volo.Abp.DependencyInjection;

namespace QuaviNia.XTime.Caching.Extension;

public interface IRedisDistributedExtension
{
    Task<T?> GetAsync<T>(string key);

    Task SetAsync<T>(string key, T value, DistributedCacheEntryOptions options);

    Task RemoveAsync(string key);
}

/// <summary>
/// Typed values over the distributed cache (Redis in the host), stored as JSON.
/// </summary>
public class RedisDistributedExtension : IRedisDistributedExtension, ITransientDependency
{
    private readonly IDistributedCache _distributedCache;

    public RedisDistributedExtension(IDistributedCache distributedCache)
    {
        _distributedCache = distributedCache;
    }

    public async Task<T?> GetAsync<T>(string key)
    {
        // A missing or blank entry yields default(T) instead of an error: null for classes, zero
        // for numbers.
        return JsonHelper.Deserialize<T>(await _distributedCache.GetStringAsync(key));
    }

    public Task SetAsync<T>(string key, T value, DistributedCacheEntryOptions options)
    {
        return _distributedCache.SetStringAsync(key, JsonHelper.SerializeObject(value), options);
    }

    public Task RemoveAsync(string key)
    {
        return _distributedCache.RemoveAsync(key);
    }
}
