/*
 * Generates a permanent Douyin mini-app QR code for a registered application client. The client's
 * stored platform app id and secret are used twice: once to fetch an access token through the
 * access-token service and once to build a Douyin client for this call, which is disposed when the
 * method ends. The QR request combines that token and the client's name with styling options from
 * the input DTO. The raw image bytes from the platform response are then returned.
 */
using System.Threading.Tasks;
using SKIT.FlurlHttpClient;
using QuaviNia.XTime.DouYin.API.Services.HttpClients;
using Microsoft.Extensions.Logging;
using QuaviNia.XTime.DouYin.API.Exceptions;
using SKIT.FlurlHttpClient.ByteDance.MicroApp;
using QuaviNia.XTime.DouYin.API.QRCode.Public.Dtos;
using QuaviNia.XTime.Site.Exceptions;
using QuaviNia.XTime.Site.Application;
using QuaviNia.XTime.DouYin.API.Application;
using SKIT.FlurlHttpClient.ByteDance.MicroApp.Models;

namespace QuaviNia.XTime.DouYin.API.QRCode;
public class QRCodesPublicAppService: APIAppService, IQRCodesPublicAppService
{
    private readonly IAccessTokenAppService _accessTokenAppService;
    private readonly IClientFactory _clientFactory;
    private readonly ILogger<QRCodesPublicAppService> _logger;

    private readonly IApplicationClientsAdminAppService _applicationClientsAdminAppService;

    public QRCodesPublicAppService(IAccessTokenAppService accessTokenAppService,
        IClientFactory clientFactory,
        ILogger<QRCodesPublicAppService> logger,
        IApplicationClientsAdminAppService applicationClientsAdminAppService)
    {
        _accessTokenAppService = accessTokenAppService;
        _clientFactory = clientFactory;
        _logger = logger;
        _applicationClientsAdminAppService= applicationClientsAdminAppService;
    }

    /// <summary>
    /// 获取永久二维码
    /// </summary>
    /// <param name="input"></param>
    /// <returns>二维码图片的字节数据</returns>
    public async Task<byte[]> CreateMiniProgramQRCodeUnlimitAsync(CreateQRCodeRequestDto input)
    {
        // A missing client, or one without Config, cannot supply platform credentials, so the call
        // stops with DataNotExistsErrorException naming ApplicationClientId.
        var applicationClient = await _applicationClientsAdminAppService.GetAsync(input.ApplicationClientId).ConfigureAwait(false);
        if (applicationClient is null || applicationClient.Config is null)
        {
            throw new DataNotExistsErrorException(nameof(input.ApplicationClientId));
        }
        var accessToken = await _accessTokenAppService.GetAccessTokenAsync(applicationClient.Config.PlatformAppId, applicationClient.Config.PlatformAppSecret).ConfigureAwait(false);

        using DouyinMicroAppClient client = _clientFactory.Create(applicationClient.Config.PlatformAppId, applicationClient.Config.PlatformAppSecret);

        // Width, colours, icon and circle-shape settings pass straight through from the input,
        // with no defaults or range checks applied here.
        AppsQrcodeCreateV1Request request = new AppsQrcodeCreateV1Request
        {
            AccessToken = accessToken.AccessToken,
            AppId = applicationClient.Config.PlatformAppId,
            AppName = applicationClient.Name,
            BackgroundColor = input.BackgroundColor,
            EncodedPath = input.EncodedPath,
            IsCircleCode = input.IsCircleCode,
            LineColor = input.LineColor,
            RequireSetIcon = input.RequireSetIcon,
            Width = input.Width,
        };
        var result = await client.ExecuteAppsQrcodeCreateV1Async(request).ConfigureAwait(false);
        // On a failed call, the HTTP status, platform error number and message are logged, and
        // only the message is carried in the thrown CreateQRCodeErrorException.
        if (!result.IsSuccessful())
        {
            _logger.LogWarning("获取永久二维码失败（状态码：{0}，错误代码：{1}，错误描述：{2}）。",
                result.GetRawStatus(),
                result.ErrorNumber,
                result.ErrorMessage);
            throw new CreateQRCodeErrorException(result.ErrorMessage);

        }
        // A successful response body is the image itself, so its raw bytes are returned without
        // decoding.
        return result.GetRawBytes();
    }
}
