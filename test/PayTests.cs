/*
 * Tests two payment flows: the public endpoint that checks a payment callback's signature, called
 * over HTTP, and IPayAppService.CreateOrderByJsapiAsync, called in process under a user set by
 * HostFixture.SignIn. Payments rows belong to a client and may hold a base64 SubjectPublicKeyInfo
 * key. A callback is signed with SHA-256 and PKCS#1 v1.5 padding over the timestamp, the nonce and
 * the body, each followed by a newline. The cases show that the payment's stored key decides the
 * check, whatever key the request carries.
 */
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using QuaviNia.XTime.DouYin.API.Pay;
using QuaviNia.XTime.DouYin.API.Pay.App.Dtos;
using QuaviNia.XTime.DouYin.API.Pay.Public.Dtos;
using QuaviNia.XTime.Site.Application;
using QuaviNia.XTime.Site.User;
using Volo.Abp;
using Xunit;

namespace QuaviNia.XTime.DouYin.API.Tests;

[Collection("host")]
public class PayTests
{
    private readonly HostFixture _host;

    public PayTests(HostFixture host)
    {
        _host = host;
    }

    /// <summary>
    /// Payments used only for orders need no key, so publicKey is left null by default.
    /// </summary>
    private async Task<Guid> AddPaymentAsync(Guid clientId, string? publicKey = null)
    {
        var payment = new Payments { Id = Guid.NewGuid(), ClientId = clientId, PublicKey = publicKey };
        await _host.AddAsync(payment);
        return payment.Id;
    }

    [Fact]
    public async Task Callback_signature_is_verified_with_the_payment_key_and_only_a_success_is_answered()
    {
        using var rsa = RSA.Create(2048);
        using var forger = RSA.Create(2048);
        var paymentId = await AddPaymentAsync(await _host.AddClientAsync(), Convert.ToBase64String(rsa.ExportSubjectPublicKeyInfo()));
        // Builds the callback body; only status varies, so a signature covers a whole body with a
        // given status.
        string Content(string status) => JsonSerializer.Serialize(new { app_id = "tt", status, order_id = "ot-1", out_order_no = "no-1", total_amount = 100, pay_channel = 1 });
        // The signed text must match the Timestamp and Nonce that VerifyAsync sends, or no
        // signature made here would ever verify.
        string Sign(string content, RSA key) => Convert.ToBase64String(key.SignData(Encoding.UTF8.GetBytes($"1700000000\nnonce\n{content}\n"), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        // The request's PublicKey is the sender's key, which defaults to rsa, the key stored with
        // the payment.
        Task<HttpResponseMessage> VerifyAsync(Guid payment, string content, string signature, RSA? sender = null) =>
            _host.CreateClient().PostAsJsonAsync("/api/app/pay-public/verify-dou-yin-signature", new VerifyDouYinSignatureRequestDto
            {
                PaymentId = payment, Timestamp = "1700000000", Nonce = "nonce", Content = content, Signature = signature,
                PublicKey = Convert.ToBase64String((sender ?? rsa).ExportSubjectPublicKeyInfo()),
            });

        var success = Content("SUCCESS");
        // The request carries the forger's key, yet a body signed with rsa is accepted, so the key
        // stored with the payment is the one used. The answer echoes the body's fields.
        var answer = await (await VerifyAsync(paymentId, success, Sign(success, rsa), forger)).Content.ReadFromJsonAsync<VerifyDouYinSignatureResponseDto?>();
        Assert.Equal(("tt", "ot-1", "no-1", 100, 1, "SUCCESS"), (answer!.AppId, answer.OrderId, answer.OutOrderNo, answer.TotalAmount, answer.PayChannel, answer.Status));
        // A valid signature on a FAIL status gives a JSON null instead of an answer, so only
        // SUCCESS is passed back.
        Assert.Null(await (await VerifyAsync(paymentId, Content("FAIL"), Sign(Content("FAIL"), rsa))).Content.ReadFromJsonAsync<VerifyDouYinSignatureResponseDto?>());

        // Changing total_amount from 100 to 1 after signing must break the signature.
        await HostFixture.AssertRefusedAsync(VerifyAsync(paymentId, success.Replace("100", "1"), Sign(success, rsa)), "DouYin:VerifySignatureError");
        // The forger signs and sends its own key. The call is refused because the stored rsa key
        // does not match that signature.
        await HostFixture.AssertRefusedAsync(VerifyAsync(paymentId, success, Sign(success, forger), forger), "DouYin:VerifySignatureError");
        // An unknown payment id is refused with a null error code, which is a different path from
        // a failed signature.
        await HostFixture.AssertRefusedAsync(VerifyAsync(Guid.NewGuid(), success, Sign(success, rsa)), null);
    }

    [Fact]
    public async Task Pay_order_is_made_for_a_signed_in_caller_of_the_client()
    {
        // The second client has no pay secret, and its orders are expected to give null.
        var clientId = await _host.AddClientAsync();
        var unsignedClientId = await _host.AddClientAsync(paySecret: null);
        var userId = Guid.NewGuid();
        // The same user has a login provider on both clients, so the only thing that differs
        // between them is the pay secret.
        await _host.AddAsync(
            new UserLoginProviders { Id = Guid.NewGuid(), UserId = userId, ApplicationClientId = clientId, OpenId = "open-1" },
            new UserLoginProviders { Id = Guid.NewGuid(), UserId = userId, ApplicationClientId = unsignedClientId, OpenId = "open-2" });
        using var scope = _host.Services.CreateScope();
        var payAppService = scope.ServiceProvider.GetRequiredService<IPayAppService>();
        CreatePayOrderRequestDto Order(Guid paymentId, string orderNo) => new() { PaymentId = paymentId, OrderNo = orderNo, Amount = 100, OpenId = "open-1" };
        var paymentId = await AddPaymentAsync(clientId);

        HostFixture.SignIn(userId);
        try
        {
            // Two orders with different numbers on one payment must get different platform order
            // ids.
            var first = await payAppService.CreateOrderByJsapiAsync(Order(paymentId, "no-1"));
            var second = await payAppService.CreateOrderByJsapiAsync(Order(paymentId, "no-2"));
            Assert.False(string.IsNullOrEmpty(first!["order_id"]));
            Assert.NotEqual(first["order_id"], second!["order_id"]);

            // A payment id that is not stored throws a BusinessException.
            await Assert.ThrowsAsync<BusinessException>(() => payAppService.CreateOrderByJsapiAsync(Order(Guid.NewGuid(), "no-3")));
            // The client without a pay secret gives null instead of throwing.
            Assert.Null(await payAppService.CreateOrderByJsapiAsync(Order(await AddPaymentAsync(unsignedClientId), "no-4")));

            // A user with no login provider for this client is refused with the code
            // "LoginProvider".
            HostFixture.SignIn(Guid.NewGuid());
            var refused = await Assert.ThrowsAsync<BusinessException>(() => payAppService.CreateOrderByJsapiAsync(Order(paymentId, "no-5")));
            Assert.Equal("LoginProvider", refused.Code);
        }
        finally
        {
            // Cleared in finally, so a failed assertion does not leave the shared collection
            // signed in.
            HostFixture.SignIn(null);
        }
    }
}
