/*
 * Request body for a mini-program QR code: which application client, then an optional path,
 * colours, width and style flags, using the SDK request's own Color type.
 */
using static SKIT.FlurlHttpClient.ByteDance.MicroApp.Models.AppsQrcodeCreateV1Request;

namespace QuaviNia.XTime.DouYin.API.QRCode.Public.Dtos;

public class CreateQRCodeRequestDto
{
    public Guid ApplicationClientId { get; set; }

    public Types.Color? BackgroundColor { get; set; }

    public string? EncodedPath { get; set; }

    public bool? IsCircleCode { get; set; }

    public Types.Color? LineColor { get; set; }

    public bool? RequireSetIcon { get; set; }

    public int? Width { get; set; }
}
