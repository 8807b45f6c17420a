/*
 * A payment's owning client id and its optional public key.
 */
namespace QuaviNia.XTime.Site.Application.Public.Dtos;

public class PaymentDto
{
    public Guid ClientId { get; set; }

    public string? PublicKey { get; set; }
}
