/*
 * Exchanges Douyin mini-app login codes for platform session data and maps them onto local
 * identity users. GetOpenId only performs the exchange and returns the platform response.
 * GetDouYinUser returns the signed-in user if there is one. Otherwise it exchanges the code and
 * looks up a login provider, first by client, openId and unionId, then by unionId alone. A matched
 * user is reused, and a provider for the current client is added when the match belongs to another
 * client. When nothing matches, it registers a new user with default roles, a login provider, a
 * personal mystery code and an optional inviter relationship.
 */
using SKIT.FlurlHttpClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Site.Application;
using QuaviNia.XTime.DouYin.API.Application;
using QuaviNia.XTime.Site.Exceptions;
using QuaviNia.XTime.DouYin.API.Exceptions;
using QuaviNia.XTime.DouYin.API.Services.HttpClients;
using Microsoft.Extensions.Logging;
using QuaviNia.XTime.DouYin.API.User.Public.Dtos;
using Volo.Abp.Uow;
using Volo.Abp.Identity;
using QuaviNia.XTime.Site.User.Manager;
using Microsoft.AspNetCore.Identity;
using QuaviNia.XTime.Site.User;
using SKIT.FlurlHttpClient.ByteDance.MicroApp;
using SKIT.FlurlHttpClient.ByteDance.MicroApp.Models;
using QuaviNia.XTime.Site.Common;
using QuaviNia.XTime.Site.Common.Admin.Dtos;
using QuaviNia.XTime.Site.Common.Dtos;
using QuaviNia.XTime.Site.Enum.MysteryCode;
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.DouYin.API.User;

public class UsersPublicAppService : APIAppService, IUsersPublicAppService
{
    private readonly IApplicationClientsAdminAppService _applicationClientsAdminAppService;
    private readonly IAccessTokenAppService _accessTokenAppService;
    private readonly IClientFactory _clientFactory;
    private readonly ILogger<UsersPublicAppService> _logger;
    private readonly IdentityUserManager _identityUserManager;
    private readonly UserLoginProvidersManager _userLoginProvidersManager;
    private readonly IIdentityRoleRepository _roleRepository;
    private readonly IUserLoginProvidersRepository _userLoginProvidersRepository;
    private readonly IMysteryCodesAdminAppService _mysteryCodesAdminAppService;
    private readonly UserRelationshipsManager _userRelationshipsManager;

    public UsersPublicAppService(IApplicationClientsAdminAppService applicationClientsAdminAppService,
        IAccessTokenAppService accessTokenAppService,
        IClientFactory clientFactory,
        ILogger<UsersPublicAppService> logger,
        IdentityUserManager identityUserManager,
        UserLoginProvidersManager userLoginProvidersManager,
        IIdentityRoleRepository roleRepository,
        IUserLoginProvidersRepository userLoginProvidersRepository,
        IMysteryCodesAdminAppService mysteryCodesAdminAppService,
        UserRelationshipsManager userRelationshipsManager)
    {
        _applicationClientsAdminAppService = applicationClientsAdminAppService;
        _accessTokenAppService = accessTokenAppService;
        _clientFactory = clientFactory;
        _logger = logger;
        _identityUserManager = identityUserManager;
        _userLoginProvidersManager = userLoginProvidersManager;
        _roleRepository = roleRepository;
        _userLoginProvidersRepository = userLoginProvidersRepository;
        _mysteryCodesAdminAppService = mysteryCodesAdminAppService;
        _userRelationshipsManager = userRelationshipsManager;
    }

    /// <summary>
    /// Resolves the application client's platform credentials, fetches an access token, and
    /// exchanges the login code and anonymous code for a session. Failures are logged and rethrown
    /// as RequestOpenIdErrorException carrying the platform message.
    /// </summary>
    public async Task<AppsJsCode2SessionV2Response> GetOpenId(GetOpenIdRequestDto input)
    {
        var applicationClient = await _applicationClientsAdminAppService.GetAsync(input.ApplicationClientId).ConfigureAwait(false);
        if (applicationClient is null || applicationClient.Config is null)
        {
            throw new DataNotExistsErrorException(nameof(input.ApplicationClientId));
        }
        var accessToken = await _accessTokenAppService.GetAccessTokenAsync(applicationClient.Config.PlatformAppId, applicationClient.Config.PlatformAppSecret).ConfigureAwait(false);

        using DouyinMicroAppClient client = _clientFactory.Create(applicationClient.Config.PlatformAppId, applicationClient.Config.PlatformAppSecret);
        AppsJsCode2SessionV2Request request = new AppsJsCode2SessionV2Request
        {
            AccessToken = accessToken.AccessToken,
            AppId = applicationClient.Config.PlatformAppId,
            AppSecret = applicationClient.Config.PlatformAppSecret,
            Code = input.Code,
            AnoymousCode = input.AnoymousCode
        };
        var response = await client.ExecuteAppsJsCode2SessionV2Async(request).ConfigureAwait(false);
        if (!response.IsSuccessful())
        {
            _logger.LogWarning("获取用户OpenId失败（状态码：{0}，错误代码：{1}，错误描述：{2}）。",
                response.GetRawStatus(),
                response.ErrorNumber,
                response.ErrorMessage);
            throw new RequestOpenIdErrorException(response.ErrorMessage);
        }
        return response;
    }

    /// <summary>
    /// Runs inside one ABP unit of work, so the user, login-provider, mystery-code and relationship
    /// writes below share the same unit of work.
    /// </summary>
    [UnitOfWork]
    public async Task<IdentityUser?> GetDouYinUser(GetDouYinUserRequestDto input)
    {
        // Both inputs are checked before any lookup: a blank code or an empty client id throws
        // ParameterValueErrorException naming that field.
        if (string.IsNullOrWhiteSpace(input.Code))
        {
            throw new ParameterValueErrorException(nameof(input.Code));
        }
        if (input.ApplicationClientId.Equals(Guid.Empty))
        {
            throw new ParameterValueErrorException(nameof(input.ApplicationClientId));
        }
        IdentityUser? iUser = null;
        // An already authenticated caller short-circuits: their stored user is returned, the
        // platform is not called, and the login code is ignored.
        if (CurrentUser.Id.HasValue)
        {
            iUser = await _identityUserManager.GetByIdAsync(CurrentUser.Id.Value).ConfigureAwait(false);
            if (iUser is not null)
            {
                return iUser;
            }
        }

        // Credentials are resolved the same way as in GetOpenId, so a missing client or config
        // ends in DataNotExistsErrorException.
        var applicationClient = await _applicationClientsAdminAppService.GetAsync(input.ApplicationClientId).ConfigureAwait(false);
        if (applicationClient is null || applicationClient.Config is null)
        {
            throw new DataNotExistsErrorException(nameof(input.ApplicationClientId));
        }
        var accessToken = await _accessTokenAppService.GetAccessTokenAsync(applicationClient.Config.PlatformAppId, applicationClient.Config.PlatformAppSecret).ConfigureAwait(false);

        using DouyinMicroAppClient client = _clientFactory.Create(applicationClient.Config.PlatformAppId, applicationClient.Config.PlatformAppSecret);
        AppsJsCode2SessionV2Request request = new AppsJsCode2SessionV2Request
        {
            AccessToken = accessToken.AccessToken,
            AppId = applicationClient.Config.PlatformAppId,
            AppSecret = applicationClient.Config.PlatformAppSecret,
            Code = input.Code,
            AnoymousCode = input.AnoymousCode
        };
        _logger.LogInformation("请求微信接口request:AppId={AppId}", request.AppId);
        var response = await client.ExecuteAppsJsCode2SessionV2Async(request).ConfigureAwait(false);
        // ErrorNumber and OpenId are logged before the success check, so Data may still be null
        // here, hence the null-conditional.
        _logger.LogInformation("请求微信接口snsJsCode2SessionResponse:ErrorNumber={ErrorNumber},OpenId={OpenId}", response.ErrorNumber, response.Data?.OpenId);
        if (!response.IsSuccessful())
        {
            _logger.LogWarning("获取用户OpenId失败（状态码：{0}，错误代码：{1}，错误描述：{2}）。",
                response.GetRawStatus(),
                response.ErrorNumber,
                response.ErrorMessage);
            throw new RequestOpenIdErrorException(response.ErrorMessage);
        }

        //查询用户登录提供器是否存在
        var loginProvider = await _userLoginProvidersManager.SelectAsync(applicationClient.Id, response.Data.OpenId, response.Data.UnionId).ConfigureAwait(false);
        _logger.LogInformation($"先用openId、unionId同时匹配查找loginProvider:{JsonHelper.SerializeObject(loginProvider)}");

        // If no provider matches this client with both the openId and the unionId, a lookup by
        // unionId alone is tried, which can find a user registered through a different client.
        if (loginProvider is null)
        {
            loginProvider = await _userLoginProvidersManager.SelectAsync(response.Data.UnionId).ConfigureAwait(false);
            _logger.LogInformation($"如果不存在，则用unionId查找其它客户端下有没有相同unionId的用户:{JsonHelper.SerializeObject(loginProvider)}");
        }
        if (loginProvider is not null)
        {
            _logger.LogInformation("获取ProviderKey");
            string providerKey = loginProvider.Id.ToString();
            _logger.LogInformation($"获取ProviderKey{providerKey}");
            iUser = await _identityUserManager.GetByIdAsync(loginProvider.UserId).ConfigureAwait(false);
            _logger.LogInformation("providerKey:" + JsonHelper.SerializeObject(iUser));
            // A provider whose user cannot be loaded, or whose user id is empty, is treated as
            // missing data rather than leading to a fresh registration.
            if (iUser == null || iUser.Id == Guid.Empty)
            {
                throw new DataNotExistsErrorException(nameof(iUser));
            }
            //判断如果只是通过unionId找到的用户，则需要在当前application中增加一个loginProvider
            if (loginProvider.ApplicationClientId!=applicationClient.Id)
            {
                _logger.LogInformation("判断如果只是通过unionId找到的用户，则需要在当前application中增加一个loginProvider开始");
                await _userLoginProvidersManager.CreateAsync(iUser.Id, applicationClient.Id, response.Data.OpenId, response.Data.UnionId, Site.Enum.User.LoginProviderStatus.Normal).ConfigureAwait(false);
                _logger.LogInformation("判断如果只是通过unionId找到的用户，则需要在当前application中增加一个loginProvider结束");
            }
            return iUser;
        }
        _logger.LogInformation("未有值采取默认注册");
        //不存在默认注册
        Guid userId = GuidGenerator.Create();
        // The id comes from ABP's GUID generator. The user name is a random 10-character string,
        // and the email is a separately generated random local part under the fixed @a.com domain,
        // created in the current tenant.
        iUser =new IdentityUser(userId,RandomHelper.RandomStr(10, true),RandomHelper.RandomStr(10, true)+ "@a.com",CurrentTenant.Id);
        _logger.LogInformation("新用户iUser:" + JsonHelper.SerializeObject(iUser));

        iUser.Name = RandomHelper.RandomStr(10, true);
        // The unionId is stored in the user's ExtraProperties as well as on the login provider.
        iUser.ExtraProperties.Add("UnionId", response.Data.UnionId);

        _logger.LogInformation("添加角色");
        // Only roles flagged both public and default are assigned, and with none the user is
        // created without roles.
        var roles = (await _roleRepository.GetListAsync().ConfigureAwait(false)).Where(s => s.IsPublic && s.IsDefault);
        if(roles is not null && roles.Any())
        {
            roles.ToList().ForEach(s => iUser.AddRole(s.Id));
        }
        _logger.LogInformation("新用户role:"+JsonHelper.SerializeObject(iUser));
       
       
        var identityResult = await _identityUserManager.CreateAsync(iUser).ConfigureAwait(false);
        _logger.LogInformation("_identityUserManager.CreateAsync:" + JsonHelper.SerializeObject(identityResult));
        // If Identity rejects the new user, StatusErrorException is thrown and none of the
        // provider, code or relationship steps run.
        if (!identityResult.Succeeded)
        {
            throw new StatusErrorException(nameof(iUser));
        }
        // The manager builds the provider, and the repository insert with autoSave true writes it
        // at once, so the new user's openId and unionId are linked before the mystery code is
        // created.
        loginProvider = await _userLoginProvidersManager.CreateAsync(iUser.Id, applicationClient.Id, response.Data.OpenId, response.Data.UnionId, Site.Enum.User.LoginProviderStatus.Normal).ConfigureAwait(false);

        loginProvider = await _userLoginProvidersRepository.InsertAsync(loginProvider, true).ConfigureAwait(false);
        _logger.LogInformation("_userLoginProvidersManager.CreateAsync");
        var config = new List<MysteryCodesConfigDto>();
        _logger.LogInformation("开始生成用户码,userId:{UserId}", iUser.Id);
        // Every newly registered user gets a personal mystery code with an empty config and a
        // DateTime.MaxValue expiry, so in effect it never expires.
        var userCodes = await _mysteryCodesAdminAppService.InsertAsync(new MysteryCodesCreateDto
        {
            ExpirationDate = DateTime.MaxValue,
            Config = config,
            Type = MysteryCodeType.Personal,
            UserId = iUser.Id,
        }).ConfigureAwait(false);
        _logger.LogInformation("userCodes:" + JsonHelper.SerializeObject(userCodes));
        // The inviter is applied only on registration. Returning users found earlier never get a
        // relationship, and a null or empty inviter skips this step.
        if (!string.IsNullOrEmpty(input.Inviter))
        {
            _logger.LogInformation($"邀请关系start:{input.Inviter}");
            var userRelationship = await _userRelationshipsManager.CreateAsync(iUser.Id, input.Inviter).ConfigureAwait(false);
            _logger.LogInformation($"邀请关系end:{JsonHelper.SerializeObject(userRelationship)}");
        }
        return iUser;
    }
}
