namespace QuaviNia.XTime.DouYin.API.User.Public.Dtos;

public class GetOpenIdRequestDto
{
    public Guid ApplicationClientId { get; set; }

    public string Code { get; set; } = string.Empty;

    public string? AnoymousCode { get; set; }
}

public class GetDouYinUserRequestDto : GetOpenIdRequestDto
{
    /// <summary>
    /// The inviter's personal code, if any.
    /// </summary>
    public string? Inviter { get; set; }
}
