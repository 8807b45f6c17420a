/*
 * Business exceptions for failed platform calls, each with a fixed DouYin error code; the host's
 * unit-of-work filter answers them as 403 with that code and the message, and the signature one
 * builds its message from the given name.
 */
using Volo.Abp;

namespace QuaviNia.XTime.DouYin.API.Exceptions;

public class CreateQRCodeErrorException : BusinessException
{
    public CreateQRCodeErrorException(string? message) : base("DouYin:CreateQRCodeError", message)
    {
    }
}

public class RequestOpenIdErrorException : BusinessException
{
    public RequestOpenIdErrorException(string? message) : base("DouYin:RequestOpenIdError", message)
    {
    }
}

public class VerifySignatureErrorException : BusinessException
{
    public VerifySignatureErrorException(string name) : base("DouYin:VerifySignatureError", $"{name} 签名验证失败")
    {
    }
}
