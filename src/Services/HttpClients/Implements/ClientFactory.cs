/*
 * Builds Douyin mini-app SDK clients on demand: each call to Create returns a new client holding
 * only the given app id and secret, and the callers here dispose it after one request.
 */
using SKIT.FlurlHttpClient.ByteDance.MicroApp;
using SKIT.FlurlHttpClient.ByteDance.MicroApp.Models;
using System.Net.Http;

namespace QuaviNia.XTime.DouYin.API.Services.HttpClients.Implements;
public class ClientFactory : IClientFactory
{
    private readonly IHttpClientFactory _httpClientFactory;

    public ClientFactory(
        IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }

    public DouyinMicroAppClient Create(string appId, string appSecret)
    {
        var client = new DouyinMicroAppClient(new DouyinMicroAppClientOptions
        {
            AppId = appId,
            AppSecret = appSecret,
        });

        return client;
    }
}
