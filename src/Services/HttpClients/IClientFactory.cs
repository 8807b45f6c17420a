/*
 * Builds a Douyin mini-app client from an app id and secret.
 */
using SKIT.FlurlHttpClient.ByteDance.MicroApp;

namespace QuaviNia.XTime.DouYin.API.Services.HttpClients;

public interface IClientFactory
{
    DouyinMicroAppClient Create(string appId, string appSecret);
}
