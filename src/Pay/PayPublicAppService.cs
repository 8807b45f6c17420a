/*
 * Checks the signature on a Douyin payment callback. When the signature holds and the content
 * reports success, it maps the callback content to a response DTO. The payment record named by the
 * callback supplies the RSA public key, and the signed message is rebuilt from the timestamp,
 * nonce and content. A bad signature, bad Base64 or unreadable content throws, a non-success
 * status returns null, and each exception is logged and rethrown.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using QuaviNia.XTime.DouYin.API.Exceptions;
using QuaviNia.XTime.DouYin.API.Pay.Public.Dtos;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Site.Application;
using QuaviNia.XTime.Site.Application.Public.Dtos;
using Volo.Abp.Data;
using Volo.Abp;
using QuaviNia.XTime.Site.Exceptions;
using QuaviNia.XTime.DouYin.API.Pay.Dtos.Public;
using Volo.Abp.MultiTenancy;
using QuaviNia.XTime.DouYin.API.Pay.Contracts;

namespace QuaviNia.XTime.DouYin.API.Pay
{
    public class PayPublicAppService : APIAppService, IPayPublicAppService
    {
        private readonly ILogger<PayPublicAppService> _logger;
        private readonly IPaymentsPublicAppService _paymentsPublicAppService;
        private readonly IDataFilter _dataFilter;
        public PayPublicAppService(
          ILogger<PayPublicAppService> logger,
          IPaymentsPublicAppService paymentsPublicAppService, IDataFilter dataFilter
          )
        {
            _logger = logger;
            _paymentsPublicAppService = paymentsPublicAppService;
            _dataFilter = dataFilter;
        }

        /// <summary>
        /// 回调通知验签
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        /// <exception cref="VerifySignatureErrorException"></exception>
        /// <exception cref="DataNotExistsErrorException"></exception>
        public async Task<VerifyDouYinSignatureResponseDto> VerifyDouYinSignature(VerifyDouYinSignatureRequestDto input)
        {
            try
            {
                _logger.LogInformation($"--成功回调通知验签开始--");


                PaymentDto paymentDto;
                // Disabling the IMultiTenant data filter lifts tenant filtering from queries made
                // inside this block. The filter is restored when the block ends.
                using (_dataFilter.Disable<IMultiTenant>())
                {
                    _logger.LogInformation($"_dataFilter.Disable<IMultiTenant>()");
                    paymentDto = await _paymentsPublicAppService.GetCreateOrderPayments(input.PaymentId);
                    if (paymentDto is null)
                    {
                        throw new BusinessException(message: "payment 配置信息不存在", logLevel: LogLevel.Warning);
                    }
                    _logger.LogInformation($"payment:" + JsonHelper.SerializeObject(paymentDto));
                }
                // Each part ends with a newline, the last one included. Timestamp 123, Nonce ab
                // and Content {} give 123\nab\n{}\n, which must match the signed bytes exactly.
                var message = $"{input.Timestamp}\n{input.Nonce}\n{input.Content}\n";

                byte[] messageBytes = Encoding.UTF8.GetBytes(message);
                using var rsa = RSA.Create();
                // PublicKey must be Base64 of a DER SubjectPublicKeyInfo. Bad Base64 throws
                // FormatException and a malformed key throws CryptographicException, both logged
                // and rethrown below.
                rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(paymentDto.PublicKey), out _);
                // Uses SHA-256 with PKCS#1 v1.5 padding. A mismatched signature shows up as false,
                // not as an exception.
                bool result = rsa.VerifyData(messageBytes, Convert.FromBase64String(input.Signature), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);

                if (!result)
                {
                    throw new VerifySignatureErrorException("DouYin");
                }


                // The content is parsed only after its signature has passed.
                var verifyDto = JsonHelper.Deserialize<VerifyDouYinDataDto>(input.Content);
                if (verifyDto is null)
                {
                    throw new DataNotExistsErrorException("Content");
                }

                // The match is ordinal and case-sensitive, so only exactly SUCCESS is mapped.
                // order_id and out_order_no are asserted non-null.
                if ("SUCCESS".Equals(verifyDto.status))
                {
                    _logger.LogInformation($"--成功回调解密成功--");
                    return new VerifyDouYinSignatureResponseDto
                    {
                        AppId = verifyDto.app_id,
                        ChannelPayId = verifyDto.channel_pay_id,
                        DiscountAmount = verifyDto.discount_amount,
                        EventTime = verifyDto.event_time,
                        MerchantUid = verifyDto.merchant_uid,
                        Message = verifyDto.message,
                        OrderId = verifyDto.order_id!,
                        OutOrderNo = verifyDto.out_order_no!,
                        PayChannel = verifyDto.pay_channel,
                        Status = verifyDto.status,
                        TotalAmount = verifyDto.total_amount,
                        UserBillPayId = verifyDto.user_bill_pay_id,
                    };
                }
                else
                {
                    _logger.LogError($"回调类型错误" + verifyDto.status);
                    return null;
                }


            }
            catch (Exception e)
            {
                _logger.LogError(e, "抖音回调通知验签出现异常");
                throw;
            }
        }

    }
}
