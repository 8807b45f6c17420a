/*
 * Starts the web host: boots the ABP modules, creates the SQLite schema if it is absent, and maps
 * five routes under /api/app onto the application service interfaces, each run inside the
 * unit-of-work filter so one call's writes commit together.
 */
using QuaviNia.XTime.DouYin.API;
using QuaviNia.XTime.DouYin.API.Application;
using QuaviNia.XTime.DouYin.API.Pay.Contracts;
using QuaviNia.XTime.DouYin.API.Pay.Public.Dtos;
using QuaviNia.XTime.DouYin.API.QRCode;
using QuaviNia.XTime.DouYin.API.QRCode.Public.Dtos;
using QuaviNia.XTime.DouYin.API.User;
using QuaviNia.XTime.DouYin.API.User.Public.Dtos;

var builder = WebApplication.CreateBuilder(args);
var abpApplication = await builder.Services.AddApplicationAsync<APIHttpApiHostModule>();
var app = builder.Build();
await abpApplication.InitializeAsync(app.Services);
using (var scope = app.Services.CreateScope())
{
    // EnsureCreated builds tables from the model only when the database is missing and applies no
    // migrations, so a changed model leaves an existing database as it is.
    scope.ServiceProvider.GetRequiredService<APIDbContext>().Database.EnsureCreated();
}

// ABP's conventional controllers are not served, so their routes are mapped here.
var api = app.MapGroup("/api/app").AddEndpointFilter<UnitOfWorkEndpointFilter>();
api.MapGet("/access-token/access-token", (IAccessTokenAppService service, string appId, string appSecret) => service.GetAccessTokenAsync(appId, appSecret));
// AsParameters binds each property of the DTO from the query string of the GET.
api.MapGet("/users-public/open-id", (IUsersPublicAppService service, [AsParameters] GetOpenIdRequestDto input) => service.GetOpenId(input));
api.MapGet("/users-public/dou-yin-user", (IUsersPublicAppService service, [AsParameters] GetDouYinUserRequestDto input) => service.GetDouYinUser(input));
api.MapPost("/qr-codes-public/mini-program-qr-code-unlimit", (IQRCodesPublicAppService service, CreateQRCodeRequestDto input) => service.CreateMiniProgramQRCodeUnlimitAsync(input));
api.MapPost("/pay-public/verify-dou-yin-signature", (IPayPublicAppService service, VerifyDouYinSignatureRequestDto input) => service.VerifyDouYinSignature(input));
app.Run();
