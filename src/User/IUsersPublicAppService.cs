/*
 * Contract for the two user GET routes: a code's platform session, and the matching user or null.
 */
using QuaviNia.XTime.DouYin.API.User.Public.Dtos;
using SKIT.FlurlHttpClient.ByteDance.MicroApp.Models;
using Volo.Abp.Identity;

namespace QuaviNia.XTime.DouYin.API.User;

public interface IUsersPublicAppService
{
    Task<AppsJsCode2SessionV2Response> GetOpenId(GetOpenIdRequestDto input);

    Task<IdentityUser?> GetDouYinUser(GetDouYinUserRequestDto input);
}
