/*
 * Checks the public QR-code endpoint. For a stored client it answers a JSON byte array that begins
 * with the PNG signature and differs when the encoded path changes. An unknown client id is
 * refused with Site:DataNotExists.
 */
using System.Net.Http.Json;
using Xunit;

namespace QuaviNia.XTime.DouYin.API.Tests;

[Collection("host")]
public class QRCodeTests
{
    private readonly HostFixture _host;

    public QRCodeTests(HostFixture host)
    {
        _host = host;
    }

    /// <summary>
    /// Width and both colors are fixed, so the encoded path is the only input that varies between
    /// calls.
    /// </summary>
    private Task<HttpResponseMessage> CreateAsync(Guid clientId, string path) =>
        _host.CreateClient().PostAsJsonAsync("/api/app/qr-codes-public/mini-program-qr-code-unlimit",
            new { ApplicationClientId = clientId, EncodedPath = path, Width = 430, LineColor = new { R = 0, G = 0, B = 128 }, BackgroundColor = new { R = 255, G = 255, B = 255 } });

    [Fact]
    public async Task QR_code_is_a_png_of_the_path_for_a_stored_client()
    {
        var clientId = await _host.AddClientAsync();
        var png = await (await CreateAsync(clientId, "pages/index?id=1")).Content.ReadFromJsonAsync<byte[]>();

        // 0x89 followed by "PNG" is the start of the fixed PNG file signature.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png![..4]);
        Assert.NotEqual(png, await (await CreateAsync(clientId, "pages/index?id=2")).Content.ReadFromJsonAsync<byte[]>());
        await HostFixture.AssertRefusedAsync(CreateAsync(Guid.NewGuid(), "pages/index"), "Site:DataNotExists");
    }
}
