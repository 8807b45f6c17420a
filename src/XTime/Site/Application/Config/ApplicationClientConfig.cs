namespace QuaviNia.XTime.Site.Application.Config;

/// <summary>
/// The JSON that an application client keeps in its Config column.
/// </summary>
public class ApplicationClientConfig
{
    public string PlatformAppId { get; set; } = string.Empty;

    public string PlatformAppSecret { get; set; } = string.Empty;

    /// <summary>
    /// The salt that pay orders are signed with.
    /// </summary>
    public string? PlatfromPaySecret { get; set; }
}
