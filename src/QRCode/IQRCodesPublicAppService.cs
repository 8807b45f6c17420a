/*
 * Contract behind the mini-program QR code POST route, returning raw bytes.
 */
using QuaviNia.XTime.DouYin.API.QRCode.Public.Dtos;

namespace QuaviNia.XTime.DouYin.API.QRCode;

public interface IQRCodesPublicAppService
{
    Task<byte[]> CreateMiniProgramQRCodeUnlimitAsync(CreateQRCodeRequestDto input);
}
