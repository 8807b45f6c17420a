/*
 * Shared host for every test class marked [Collection("host")]; xUnit builds one HostFixture and
 * passes the same instance to each of them. Each helper opens its own DI scope, so every call gets
 * a fresh APIDbContext. AddClientAsync stores an application client whose Config is a serialized
 * ApplicationClientConfig, and the tests pass its id to the endpoints. GetAsync and
 * AssertRefusedAsync check the status code before they read the JSON body. SignIn sets a principal
 * for calls made in process and must be reset after use.
 */
using System.Net;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Site.Application;
using QuaviNia.XTime.Site.Application.Config;
using Xunit;

namespace QuaviNia.XTime.DouYin.API.Tests;

[CollectionDefinition("host")]
public class HostCollection : ICollectionFixture<HostFixture>
{
}

/// <summary>
/// The host as it is started, on a fresh SQLite file and the local Redis. Redis outlives a run, so
/// every client gets a new platform app id.
/// </summary>
public class HostFixture : WebApplicationFactory<Program>
{
    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        // Each fixture instance gets its own SQLite file in the temp folder, named with a Guid.
        // Data therefore lasts across the tests of one run but not from one run to the next.
        builder.UseSetting("ConnectionStrings:Default", $"Data Source={Path.Combine(Path.GetTempPath(), $"douyin-{Guid.NewGuid():N}.db")}");
    }

    public async Task AddAsync(params object[] entities)
    {
        using var scope = Services.CreateScope();
        var dbContext = scope.ServiceProvider.GetRequiredService<APIDbContext>();
        dbContext.AddRange(entities);
        await dbContext.SaveChangesAsync();
    }

    public T Query<T>(Func<APIDbContext, T> query)
    {
        using var scope = Services.CreateScope();
        return query(scope.ServiceProvider.GetRequiredService<APIDbContext>());
    }

    public async Task<Guid> AddClientAsync(string? paySecret = "salt")
    {
        // A null paySecret stores a client without a pay secret, and PayTests expects an order for
        // such a client to come back as null.
        var config = new ApplicationClientConfig { PlatformAppId = $"tt-{Guid.NewGuid()}", PlatformAppSecret = "secret", PlatfromPaySecret = paySecret };
        var applicationClient = new ApplicationClients { Id = Guid.NewGuid(), Name = "test", Config = JsonHelper.SerializeObject(config) };
        await AddAsync(applicationClient);
        return applicationClient.Id;
    }

    public async Task<JsonElement> GetAsync(string url)
    {
        var response = await CreateClient().GetAsync(url);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }

    public static async Task AssertRefusedAsync(Task<HttpResponseMessage> call, string? code)
    {
        var response = await call;
        Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
        // The body must hold error.code. When the expected code is null, the value must be JSON
        // null, because GetString gives null for a JSON null and GetProperty throws when the
        // property is missing.
        Assert.Equal(code, (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("error").GetProperty("code").GetString());
    }

    public static void SignIn(Guid? userId)
    {
        // The user id goes into a NameIdentifier claim. Passing null clears the principal, so
        // callers put that call in a finally block to keep later tests from running as this user.
        Thread.CurrentPrincipal = userId is null ? null : new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, userId.ToString()!) }));
    }
}
