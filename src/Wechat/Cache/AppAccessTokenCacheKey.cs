namespace QuaviNia.XTime.DouYin.API.Wechat.Cache;

/// <summary>
/// One cache key per platform app id.
/// </summary>
public class AppAccessTokenCacheKey
{
    private readonly string _appId;

    public AppAccessTokenCacheKey(string appId)
    {
        _appId = appId;
    }

    public override string ToString() => $"AppAccessToken:{_appId}";
}
