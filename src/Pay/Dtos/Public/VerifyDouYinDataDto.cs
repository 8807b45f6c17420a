namespace QuaviNia.XTime.DouYin.API.Pay.Dtos.Public;

/// <summary>
/// The payment callback's JSON, its members named as the platform sends them.
/// </summary>
public class VerifyDouYinDataDto
{
    public string? app_id { get; set; }

    public string? status { get; set; }

    public string? order_id { get; set; }

    public string? out_order_no { get; set; }

    public int total_amount { get; set; }

    public int discount_amount { get; set; }

    public int pay_channel { get; set; }

    public string? channel_pay_id { get; set; }

    public string? merchant_uid { get; set; }

    public string? message { get; set; }

    public long event_time { get; set; }

    public string? user_bill_pay_id { get; set; }
}
