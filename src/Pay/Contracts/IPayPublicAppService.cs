/*
 * Contract behind the verify-dou-yin-signature POST route of the host.
 */
using QuaviNia.XTime.DouYin.API.Pay.Public.Dtos;

namespace QuaviNia.XTime.DouYin.API.Pay.Contracts;

public interface IPayPublicAppService
{
    Task<VerifyDouYinSignatureResponseDto> VerifyDouYinSignature(VerifyDouYinSignatureRequestDto input);
}
