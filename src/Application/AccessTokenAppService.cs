/*
 * Returns a Douyin mini-app access token for an app, reusing the cached one until its stored
 * expiry and otherwise requesting a new one and caching it. A distributed lock named per app id
 * wraps the cache read, the token request and the cache write. Concurrent callers for one app
 * therefore run one at a time, and a waiting caller finds the token the first one stored.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using QuaviNia.XTime.DouYin.API.DistributedLock;
using QuaviNia.XTime.DouYin.API.DistributedLock.Implements;
using QuaviNia.XTime.DouYin.API.Wechat.Cache;
using System.Threading;
using QuaviNia.XTime.DouYin.API.Cache.Dtos;
using QuaviNia.XTime.Caching.Extension;
using QuaviNia.XTime.DouYin.API.Services.HttpClients;
using SKIT.FlurlHttpClient.ByteDance.MicroApp;
using SKIT.FlurlHttpClient.ByteDance.MicroApp.Models;
using Volo.Abp;

namespace QuaviNia.XTime.DouYin.API.Application;

public class AccessTokenAppService : APIAppService, IAccessTokenAppService
{
    private readonly IRedisDistributedExtension _distributedCacheExtension;

    private readonly IDistributedLockFactory _distributedLockFactory;

    private readonly ILogger<AccessTokenAppService> _logger;

    private readonly IClientFactory _clientFactory;

    public AccessTokenAppService(
        IRedisDistributedExtension distributedCacheExtension,
        IDistributedLockFactory distributedLockFactory,
        ILogger<AccessTokenAppService> logger,
        IClientFactory clientFactory
    )
    {
        _distributedCacheExtension = distributedCacheExtension;
        _distributedLockFactory = distributedLockFactory;
        _logger = logger;
        _clientFactory = clientFactory;
    }

    /// <summary>
    /// When the response carries no access token, nothing is written and the method returns
    /// whatever was read from the cache at the start: null, or the expired item whose key was just
    /// removed.
    /// </summary>
    public async Task<AccessTokenCacheItem?> GetAccessTokenAsync(string appId, string appSecret, CancellationToken cancellationToken = default)
    {
        _logger.LogInformation($"--获取 AccessToken 开始--");

        cancellationToken.ThrowIfCancellationRequested();

        var lockName = $"WechatAccessTokenCacheKey_{appId}";
        // AcquireAsync gets no timeout, so it waits until the lock is free. The await using
        // declaration releases the lock when the method returns or throws.
        await using var applicationLock = await _distributedLockFactory.Create(lockName).AcquireAsync();
        _logger.LogInformation("获取到锁：{AppId}", appId);

        var accessTokenCacheKey = new AppAccessTokenCacheKey(appId);
        _logger.LogInformation($"获取缓存值  accessTokenCacheKey={accessTokenCacheKey}");

        var accessTokenCacheItem = await _distributedCacheExtension.GetAsync<AccessTokenCacheItem>(accessTokenCacheKey.ToString());
        // An item is reused only when both the token and the expiry are present. An item missing
        // either falls through to a new request.
        if (accessTokenCacheItem?.AccessToken is not null && accessTokenCacheItem?.ExpiresTime is not null)
        {
            // Convert.ToInt32 rounds to the nearest whole second. An expiry 90.4 seconds ahead
            // gives 90, so the item is reused; one 2 seconds past gives -2, so the key is removed
            // and a new token is fetched.
            var intervalSeconds = Convert.ToInt32((accessTokenCacheItem.ExpiresTime.Value - DateTime.Now).TotalSeconds);
            if (intervalSeconds >= 0)
            {
                _logger.LogInformation(
                    $"在缓存中获取到了未过期的的 access_token，过期时间：{accessTokenCacheItem.ExpiresTime:G}，过期倒计时（秒）：{intervalSeconds}。");
                return accessTokenCacheItem;
            }

            _logger.LogInformation(
                $"缓存中的 access_token 已过期，过期时间：{accessTokenCacheItem.ExpiresTime:G}。");

            await _distributedCacheExtension.RemoveAsync(accessTokenCacheKey.ToString());
        }

        var requestId = string.Format("{0:X19}", Guid.NewGuid().ToString().Replace("-", string.Empty)) +
                        string.Format("{0:d5}", DateTime.Now.Ticks % 100000);
        _logger.LogInformation("requestId:{RequestId}", requestId);

        using var client = _clientFactory.Create(appId, appSecret);
        var request = new AppsTokenV2Request
        {
            GrantType = "authorization_client",
            AppId = appId,
            AppSecret = appSecret,
        };
        var response = await client.ExecuteAppsTokenV2Async(request);

        // A failed response is logged and turned into a BusinessException; nothing is cached.
        if (!response.IsSuccessful())
        {
            _logger.LogInformation($"Error:" + response.ErrorMessage);
            _logger.LogInformation($"Subcode:" + response.RawText);
            _logger.LogInformation("调用过程出错，请稍后再试");
            throw new BusinessException("AccessTokenAppService", "调用过程出错，请稍后再试");
        }
        else
        {
            _logger.LogInformation("响应结果：{0}", response.GetRawStatus());

            // If expires_in isn't a valid integer, 5400 seconds is used. With "7200" the item
            // expires 7200 seconds from now.
            if (!int.TryParse(response.ExpiresInRaw, out int seconds))
            {
                seconds = 5400;
                _logger.LogInformation($"转换整数失败:" + response.ExpiresInRaw);
            }

            if (response.AccessToken != null)
            {
                var nowDate = DateTime.Now;
                var expiresTime = nowDate.AddSeconds(seconds);
                accessTokenCacheKey = new AppAccessTokenCacheKey(appId);

                _logger.LogInformation($"构造获取缓存key  accessTokenCacheKey={accessTokenCacheKey}");

                accessTokenCacheItem = new AccessTokenCacheItem(response.AccessToken, expiresTime);

                _logger.LogInformation($"accessTokenCacheItem={accessTokenCacheItem}");

                // The cache entry lives a fixed 7200 seconds whatever expires_in was. Reuse is
                // decided by the stored ExpiresTime, so an entry past that time is removed and
                // replaced before the cache drops it.
                var distributedCacheEntryOptions = new Microsoft.Extensions.Caching.Distributed.DistributedCacheEntryOptions()
                {
                    AbsoluteExpirationRelativeToNow = TimeSpan.FromSeconds(7200)
                };

                _logger.LogInformation($"写入缓存值");

                await _distributedCacheExtension.SetAsync(
                    accessTokenCacheKey.ToString(),
                    accessTokenCacheItem,
                    distributedCacheEntryOptions
                );
            }

            _logger.LogInformation($"调用成功,{response.GetRawStatus()}");

            _logger.LogInformation($"--获取 AccessToken 结束--");

            return accessTokenCacheItem;
        }
    }
}
