/*
 * Input for creating a pay order through CreateOrderByJsapiAsync; its required strings default to
 * empty rather than null.
 */
namespace QuaviNia.XTime.DouYin.API.Pay.App.Dtos;

public class CreatePayOrderRequestDto
{
    public Guid PaymentId { get; set; }

    public string OrderNo { get; set; } = string.Empty;

    /// <summary>
    /// In fen (cents).
    /// </summary>
    public int Amount { get; set; }

    public string OpenId { get; set; } = string.Empty;

    public string? OrderEntrySchema { get; set; }
}
