/*
 * Checks the public user endpoints. open-id turns a login code into platform ids, and dou-yin-user
 * finds or registers the user for a client and a code. Registering stores a user, one login
 * provider for the client and one personal mystery code. A later client using the same code adds a
 * second provider to that same user. Every test makes new clients and Guid codes, because the
 * database is shared by all the tests of the collection.
 */
using Microsoft.Extensions.DependencyInjection;
using QuaviNia.XTime.DouYin.API.User;
using QuaviNia.XTime.DouYin.API.User.Public.Dtos;
using QuaviNia.XTime.Site.Enum.MysteryCode;
using QuaviNia.XTime.Site.Enum.User;
using Volo.Abp.Identity;
using Xunit;

namespace QuaviNia.XTime.DouYin.API.Tests;

[Collection("host")]
public class UserTests
{
    private readonly HostFixture _host;

    public UserTests(HostFixture host)
    {
        _host = host;
    }

    private async Task<(string? OpenId, string? UnionId)> GetSessionAsync(Guid clientId, string code)
    {
        // AnoymousCode is sent empty, and both ids are read from the answer's data object.
        var data = (await _host.GetAsync($"/api/app/users-public/open-id?ApplicationClientId={clientId}&Code={code}&AnoymousCode=")).GetProperty("data");
        return (data.GetProperty("openId").GetString(), data.GetProperty("unionId").GetString());
    }

    private static string UserUrl(Guid clientId, string code, string inviter = "") =>
        $"/api/app/users-public/dou-yin-user?ApplicationClientId={clientId}&Code={code}&AnoymousCode=&Inviter={inviter}";

    /// <summary>
    /// Gives the raw response, so refusals can be checked without the 200 check that GetUserIdAsync
    /// makes through HostFixture.GetAsync.
    /// </summary>
    private Task<HttpResponseMessage> CallUserAsync(Guid clientId, string code, string inviter = "") => _host.CreateClient().GetAsync(UserUrl(clientId, code, inviter));

    private async Task<Guid> GetUserIdAsync(Guid clientId, string code, string inviter = "") => (await _host.GetAsync(UserUrl(clientId, code, inviter))).GetProperty("id").GetGuid();

    [Fact]
    public async Task Open_id_depends_on_client_and_code_and_union_id_on_code_alone()
    {
        var first = await _host.AddClientAsync();
        var code = Guid.NewGuid().ToString();
        var session = await GetSessionAsync(first, code);

        Assert.False(string.IsNullOrEmpty(session.OpenId));
        // Asking again with the same client and code must give the same pair of ids.
        Assert.Equal(session, await GetSessionAsync(first, code));
        var other = await GetSessionAsync(await _host.AddClientAsync(), code);
        Assert.NotEqual(session.OpenId, other.OpenId);
        // The open id changes with the client while the union id stays the same for the same code.
        Assert.Equal(session.UnionId, other.UnionId);

        // An unknown client is refused as missing data, and an empty code on a known client as a
        // failed open-id request.
        await HostFixture.AssertRefusedAsync(_host.CreateClient().GetAsync($"/api/app/users-public/open-id?ApplicationClientId={Guid.NewGuid()}&Code=c"), "Site:DataNotExists");
        await HostFixture.AssertRefusedAsync(_host.CreateClient().GetAsync($"/api/app/users-public/open-id?ApplicationClientId={first}&Code="), "DouYin:RequestOpenIdError");
    }

    [Fact]
    public async Task New_code_registers_one_user_whom_the_same_account_finds_again()
    {
        // Only "member" is both public and default. The expected role set below is read from the
        // database, so matching roles added by other tests also count.
        await _host.AddAsync(
            new IdentityRole { Id = Guid.NewGuid(), Name = "member", IsPublic = true, IsDefault = true },
            new IdentityRole { Id = Guid.NewGuid(), Name = "public", IsPublic = true },
            new IdentityRole { Id = Guid.NewGuid(), Name = "default", IsDefault = true });
        var first = await _host.AddClientAsync();
        var code = Guid.NewGuid().ToString();
        var session = await GetSessionAsync(first, code);

        var user = await _host.GetAsync(UserUrl(first, code));
        var userId = user.GetProperty("id").GetGuid();
        Assert.EndsWith("@a.com", user.GetProperty("email").GetString());
        Assert.False(string.IsNullOrEmpty(user.GetProperty("name").GetString()));
        Assert.Equal(session.UnionId, user.GetProperty("extraProperties").GetProperty("UnionId").GetString());
        // A new user gets exactly the roles that are both public and default.
        Assert.Equal(
            _host.Query(db => db.Roles.Where(role => role.IsPublic && role.IsDefault).Select(role => role.Id).OrderBy(id => id).ToList()),
            user.GetProperty("roleIds").EnumerateArray().Select(id => id.GetGuid()).OrderBy(id => id).ToList());
        // Exactly one login provider exists, holding the session's open id and union id with
        // status Normal.
        var provider = Assert.Single(_host.Query(db => db.UserLoginProviders.Where(x => x.UserId == userId).ToList()));
        Assert.Equal((first, session.OpenId, session.UnionId, LoginProviderStatus.Normal), (provider.ApplicationClientId, provider.OpenId, provider.UnionId, provider.Status));
        var personalCode = Assert.Single(_host.Query(db => db.MysteryCodes.Where(x => x.UserId == userId).ToList()));
        // The personal mystery code is made with no end date (DateTime.MaxValue).
        Assert.Equal((MysteryCodeType.Personal, DateTime.MaxValue), (personalCode.Type, personalCode.ExpirationDate));

        Assert.Equal(userId, await GetUserIdAsync(first, code));
        // Finding the user again must not add a second provider.
        Assert.Single(_host.Query(db => db.UserLoginProviders.Where(x => x.UserId == userId).ToList()));

        var second = await _host.AddClientAsync();
        // Under the second client the open id differs, so the shared union id is what leads back
        // to the same user. A second provider is added, and no second mystery code.
        Assert.Equal(userId, await GetUserIdAsync(second, code));
        Assert.Equal(new[] { first, second }.Order(), _host.Query(db => db.UserLoginProviders.Where(x => x.UserId == userId).Select(x => x.ApplicationClientId).ToList()).Order());
        Assert.Single(_host.Query(db => db.MysteryCodes.Where(x => x.UserId == userId).ToList()));
    }

    [Fact]
    public async Task Inviter_is_linked_and_an_unknown_inviter_stores_nothing()
    {
        var clientId = await _host.AddClientAsync();
        var inviterId = await GetUserIdAsync(clientId, Guid.NewGuid().ToString());
        // The inviter's personal mystery code is what the Inviter parameter takes.
        var inviterCode = _host.Query(db => db.MysteryCodes.Single(x => x.UserId == inviterId).Code);

        var userId = await GetUserIdAsync(clientId, Guid.NewGuid().ToString(), inviterCode);
        Assert.Equal(inviterId, _host.Query(db => db.UserRelationships.Single(x => x.UserId == userId).InviterUserId));

        // Counts users, providers and mystery codes together, so any partial registration would
        // change the tuple.
        var counts = () => _host.Query(db => (db.Users.Count(), db.UserLoginProviders.Count(), db.MysteryCodes.Count()));
        var before = counts();
        // An Inviter code that does not exist is refused, and the unchanged counts show nothing
        // was stored for the new code.
        await HostFixture.AssertRefusedAsync(CallUserAsync(clientId, Guid.NewGuid().ToString(), "no-such-code"), "Site:DataNotExists");
        Assert.Equal(before, counts());
    }

    [Fact]
    public async Task Bad_requests_are_refused_and_a_signed_in_caller_comes_back()
    {
        var clientId = await _host.AddClientAsync();
        // An empty code and Guid.Empty as client id fail the parameter checks. A Guid that is not
        // stored fails as missing data.
        await HostFixture.AssertRefusedAsync(CallUserAsync(clientId, ""), "Site:ParameterValueError");
        await HostFixture.AssertRefusedAsync(CallUserAsync(Guid.Empty, "c"), "Site:ParameterValueError");
        await HostFixture.AssertRefusedAsync(CallUserAsync(Guid.NewGuid(), "c"), "Site:DataNotExists");

        var userId = await GetUserIdAsync(clientId, Guid.NewGuid().ToString());
        // SignIn sets the principal on this thread, and the service below is resolved and called
        // here in process.
        HostFixture.SignIn(userId);
        try
        {
            using var scope = _host.Services.CreateScope();
            // An unknown client would be refused, were the client looked up or the platform called.
            var user = await scope.ServiceProvider.GetRequiredService<IUsersPublicAppService>().GetDouYinUser(
                new GetDouYinUserRequestDto { ApplicationClientId = Guid.NewGuid(), Code = "unused" });
            Assert.Equal(userId, user!.Id);
        }
        finally
        {
            // Cleared in finally, so later tests in the collection do not run as this user.
            HostFixture.SignIn(null);
        }
    }
}
