namespace QuaviNia.XTime.Site.Common.Dtos;

/// <summary>
/// One entry of a mystery code's config; the back end writes none yet.
/// </summary>
public class MysteryCodesConfigDto
{
}
