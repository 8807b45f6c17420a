/*
 * Input for creating a mystery code; the service picks the Code itself and serializes Config to
 * JSON.
 */
using QuaviNia.XTime.Site.Common.Dtos;
using QuaviNia.XTime.Site.Enum.MysteryCode;

namespace QuaviNia.XTime.Site.Common.Admin.Dtos;

public class MysteryCodesCreateDto
{
    public DateTime ExpirationDate { get; set; }

    public List<MysteryCodesConfigDto> Config { get; set; } = new();

    public MysteryCodeType Type { get; set; }

    public Guid UserId { get; set; }
}
