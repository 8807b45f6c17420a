/*
 * Checks that the access-token endpoint keeps one token for each platform app id and makes a new
 * one once the cached item has expired, and that an empty secret is refused. Tokens are read over
 * HTTP through HostFixture.GetAsync. Expiry is forced by writing an item dated in the past into
 * Redis under the app's cache key. Each app id is a fresh Guid, so tokens that Redis kept from
 * earlier runs are never found.
 */
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.DependencyInjection;
using QuaviNia.XTime.Caching.Extension;
using QuaviNia.XTime.DouYin.API.Cache.Dtos;
using QuaviNia.XTime.DouYin.API.Wechat.Cache;
using Xunit;

namespace QuaviNia.XTime.DouYin.API.Tests;

[Collection("host")]
public class AccessTokenTests
{
    private readonly HostFixture _host;

    public AccessTokenTests(HostFixture host)
    {
        _host = host;
    }

    /// <summary>
    /// The secret is fixed and only the app id changes, so the app id is what picks the cached
    /// token.
    /// </summary>
    private async Task<string?> GetTokenAsync(string appId, string appSecret = "s-a") =>
        (await _host.GetAsync($"/api/app/access-token/access-token?appId={appId}&appSecret={appSecret}")).GetProperty("accessToken").GetString();

    [Fact]
    public async Task Token_is_cached_per_app_until_it_expires()
    {
        var appId = $"tt-{Guid.NewGuid()}";
        var token = await GetTokenAsync(appId);

        Assert.False(string.IsNullOrEmpty(token));
        Assert.Equal(token, await GetTokenAsync(appId));
        // A different app id must not get the first app's token, which shows the cache is keyed by
        // app id.
        Assert.NotEqual(token, await GetTokenAsync($"tt-{Guid.NewGuid()}"));

        using (var scope = _host.Services.CreateScope())
        {
            // Overwrites the cached entry for this app with the token "expired", whose expiry is
            // one second ago, so the next request has to treat it as stale.
            await scope.ServiceProvider.GetRequiredService<IRedisDistributedExtension>().SetAsync(
                new AppAccessTokenCacheKey(appId).ToString(), new AccessTokenCacheItem("expired", DateTime.Now.AddSeconds(-1)), new DistributedCacheEntryOptions());
        }
        var renewed = await GetTokenAsync(appId);
        Assert.NotEqual("expired", renewed);
        // The renewed token must differ from both the stale value and the first token, so a new
        // one was fetched rather than an older one reused.
        Assert.NotEqual(token, renewed);
    }

    [Fact]
    public async Task Refused_credentials_answer_403_with_the_service_message()
    {
        // An empty appSecret makes the platform call fail. The endpoint then answers 403, and the
        // body carries the service's error message, checked below.
        var response = await _host.CreateClient().GetAsync($"/api/app/access-token/access-token?appId=tt-{Guid.NewGuid()}&appSecret=");
        Assert.Equal(System.Net.HttpStatusCode.Forbidden, response.StatusCode);
        Assert.Contains("调用过程出错，请稍后再试", await response.Content.ReadAsStringAsync());
    }
}
