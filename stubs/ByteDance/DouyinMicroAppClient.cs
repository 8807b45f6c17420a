// Stand-in for SKIT.FlurlHttpClient.ByteDance.MicroApp's client and the DouYin open platform behind it
// (neither is served or reachable): each answer is computed in process from the request; nothing goes
// over the network.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using QRCoder;
using SKIT.FlurlHttpClient.ByteDance.MicroApp.Models;

namespace SKIT.FlurlHttpClient.ByteDance.MicroApp;

public class DouyinMicroAppClientOptions
{
    public string? AppId { get; set; }

    public string? AppSecret { get; set; }

    public string? ECPaySalt { get; set; }
}

public class DouyinMicroAppClient : IDisposable
{
    private readonly DouyinMicroAppClientOptions _options;

    public DouyinMicroAppClient(DouyinMicroAppClientOptions options)
    {
        _options = options;
    }

    /// <summary>
    /// A fresh random token for every call that names an app id and a secret.
    /// </summary>
    public Task<AppsTokenV2Response> ExecuteAppsTokenV2Async(AppsTokenV2Request request)
    {
        if (string.IsNullOrEmpty(request.AppId) || string.IsNullOrEmpty(request.AppSecret))
        {
            return Error<AppsTokenV2Response>(40014, "bad params: appid or secret is empty");
        }
        return Answer(new AppsTokenV2Response { AccessToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(20)), ExpiresInRaw = "7200" });
    }

    /// <summary>
    /// A code stands for one platform account: the OpenId depends on the app and the code, the
    /// UnionId on the code alone, so it is the same in every app.
    /// </summary>
    public Task<AppsJsCode2SessionV2Response> ExecuteAppsJsCode2SessionV2Async(AppsJsCode2SessionV2Request request)
    {
        if (string.IsNullOrEmpty(request.Code))
        {
            return Error<AppsJsCode2SessionV2Response>(40014, "bad params: code is empty");
        }
        return Answer(new AppsJsCode2SessionV2Response { Data = new() { OpenId = Hash($"{request.AppId}\n{request.Code}"), UnionId = Hash(request.Code) } });
    }

    /// <summary>
    /// The body is a PNG of a QR code that encodes the path, in the given colours and width.
    /// </summary>
    public Task<AppsQrcodeCreateV1Response> ExecuteAppsQrcodeCreateV1Async(AppsQrcodeCreateV1Request request)
    {
        if (string.IsNullOrEmpty(request.AccessToken))
        {
            return Error<AppsQrcodeCreateV1Response>(40002, "bad params: access_token is empty");
        }
        using var data = QRCodeGenerator.GenerateQrCode(request.EncodedPath ?? string.Empty, QRCodeGenerator.ECCLevel.M);
        var pixelsPerModule = Math.Max(1, (request.Width ?? 430) / data.ModuleMatrix.Count);
        var png = new PngByteQRCode(data).GetGraphic(pixelsPerModule, Rgba(request.LineColor, 0), Rgba(request.BackgroundColor, 255));
        return Answer(new AppsQrcodeCreateV1Response(), png);
    }

    /// <summary>
    /// Orders are signed with the client's ECPaySalt; every order that is accepted gets a new id.
    /// </summary>
    public Task<AppsTradeCreateOrderV2Response> ExecuteAppsTradeCreateOrderV2Async(AppsTradeCreateOrderV2Request request)
    {
        if (string.IsNullOrEmpty(_options.ECPaySalt))
        {
            return Error<AppsTradeCreateOrderV2Response>(2008, "sign error: no payment salt");
        }
        if (string.IsNullOrEmpty(request.OpenId) || string.IsNullOrEmpty(request.OutOrderNumber) || request.TotalAmount <= 0)
        {
            return Error<AppsTradeCreateOrderV2Response>(2001, "bad params: open_id, out_order_no and a positive total_amount are required");
        }
        return Answer(new AppsTradeCreateOrderV2Response { Data = new() { OrderId = "ot" + Guid.NewGuid().ToString("N") } });
    }

    public void Dispose()
    {
    }

    private static string Hash(string text) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)))[..32].ToLowerInvariant();

    private static byte[] Rgba(AppsQrcodeCreateV1Request.Types.Color? color, byte fallback) =>
        new[] { (byte)(color?.R ?? fallback), (byte)(color?.G ?? fallback), (byte)(color?.B ?? fallback), (byte)255 };

    private static Task<T> Error<T>(int errorNumber, string errorMessage) where T : ResponseBase, new() =>
        Answer(new T { ErrorNumber = errorNumber, ErrorMessage = errorMessage });

    private static Task<T> Answer<T>(T response, byte[]? body = null) where T : ResponseBase
    {
        if (body is null)
        {
            response.RawText = JsonSerializer.Serialize(response);
        }
        response.RawBytes = body ?? Encoding.UTF8.GetBytes(response.RawText!);
        return Task.FromResult(response);
    }
}
