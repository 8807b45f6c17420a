namespace QuaviNia.XTime.DouYin.API.Pay.Public.Dtos;

public class VerifyDouYinSignatureRequestDto
{
    public Guid PaymentId { get; set; }

    public string? Timestamp { get; set; }

    public string? Nonce { get; set; }

    /// <summary>
    /// The callback's JSON.
    /// </summary>
    public string Content { get; set; } = string.Empty;

    /// <summary>
    /// Base64 RSA SHA-256 signature of "{Timestamp}\n{Nonce}\n{Content}\n".
    /// </summary>
    public string Signature { get; set; } = string.Empty;

    /// <summary>
    /// Not used: the signature is checked with the payment's stored platform key.
    /// </summary>
    public string PublicKey { get; set; } = string.Empty;
}

public class VerifyDouYinSignatureResponseDto
{
    public string? AppId { get; set; }

    public string? ChannelPayId { get; set; }

    public int DiscountAmount { get; set; }

    public long EventTime { get; set; }

    public string? MerchantUid { get; set; }

    public string? Message { get; set; }

    public string OrderId { get; set; } = string.Empty;

    public string OutOrderNo { get; set; } = string.Empty;

    public int PayChannel { get; set; }

    public string? Status { get; set; }

    public int TotalAmount { get; set; }

    public string? UserBillPayId { get; set; }
}
