/*
 * Creates a Douyin trade order for the current user and returns the platform's order id. It
 * resolves the payment configuration by id, then the application client that owns it, and parses
 * that client's JSON config for the platform pay secret. It also requires a login provider record
 * linking the current user to that client before any request is sent. Missing data and thrown
 * errors are logged and rethrown, while a rejected order yields null.
 */
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;
using QuaviNia.XTime.DouYin.API.Pay.Public.Dtos;
using QuaviNia.XTime.DouYin.API.Pay.App.Dtos;
using Microsoft.Extensions.Logging;
using Volo.Abp.Application.Services;
using Volo.Abp;
using SKIT.FlurlHttpClient.ByteDance.MicroApp;
using SKIT.FlurlHttpClient.ByteDance.MicroApp.Models;
using QuaviNia.XTime.Site.Exceptions;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Site.Application;
using Volo.Abp.Uow;
using Microsoft.Extensions.Options;
using QuaviNia.XTime.Site.Application.Public.Dtos;
using QuaviNia.XTime.Site.Application.Config;
using QuaviNia.XTime.Site.User;
using System.Collections.Generic;
using Volo.Abp.Data;
using AutoMapper;
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.DouYin.API.Pay
{
    public class PayAppService : APIAppService, IPayAppService
    {
        readonly IApplicationClientsRepository _applicationClientsRepository;
        private readonly ILogger<PayAppService> _logger;
        private readonly IPaymentsPublicAppService _paymentsPublicAppService;
        private readonly IUserLoginProvidersRepository _userLoginProvidersRepository;
        private readonly IDataFilter _dataFilter;
        public PayAppService(
          IApplicationClientsRepository applicationClientsRepository, ILogger<PayAppService> logger, IPaymentsPublicAppService paymentsPublicAppService, IUserLoginProvidersRepository userLoginProvidersRepository,
                    IDataFilter dataFilter
            )
        {
            _applicationClientsRepository = applicationClientsRepository;
            _logger = logger;
            _paymentsPublicAppService = paymentsPublicAppService;
            _userLoginProvidersRepository = userLoginProvidersRepository;
            _dataFilter = dataFilter;
        }

        /// <summary>
        /// With RemoteService disabled, ABP doesn't expose this method as an HTTP endpoint, so only
        /// in-process callers reach it.
        /// </summary>
        [RemoteService(IsEnabled = false)]
        public virtual async Task<IDictionary<string, string>?> CreateOrderByJsapiAsync(CreatePayOrderRequestDto input)
        {
            // Stays null unless the order call succeeds, so a rejected order returns null rather
            // than throwing.
            IDictionary<string, string>? responseDto = null;

            try
            {
                _logger.LogInformation("--微信支付jsapi 下单开始--");

                PaymentDto payment = await _paymentsPublicAppService.GetCreateOrderPayments(input.PaymentId);
                if (payment is null)
                {
                    throw new BusinessException(message: "payment 配置信息不存在", logLevel: LogLevel.Warning);
                }
                var applicationClientId = payment.ClientId;
                // The payment's ClientId links it to an application client; a missing client
                // raises a BusinessException instead of returning null.
                var applicationClient = await _applicationClientsRepository.FirstOrDefaultAsync(x => x.Id == applicationClientId);
                if (applicationClient is null)
                {
                    throw new BusinessException("ApplicationClient", logLevel: LogLevel.Warning);
                }
                var applicationClientConfig = JsonHelper.Deserialize<ApplicationClientConfig>(applicationClient.Config);
                if (applicationClientConfig is null)
                {
                    throw new BusinessException("ApplicationClientConfig", logLevel: LogLevel.Warning);
                }

                // CurrentUser.Id is null for an anonymous caller, so no record matches and the
                // call fails with the LoginProvider BusinessException. The record is only checked
                // for existence.
                var loginProvider = await _userLoginProvidersRepository.FirstOrDefaultAsync(x => x.UserId == CurrentUser.Id && x.ApplicationClientId == applicationClientId);
                if (loginProvider is null)
                {
                    throw new BusinessException("LoginProvider", logLevel: LogLevel.Warning);
                }

                // The only client option set is the pay salt, taken from the client config's
                // PlatfromPaySecret.
                var douyinOptions = new DouyinMicroAppClientOptions
                {
                    ECPaySalt = applicationClientConfig.PlatfromPaySecret,
                };
                using var client = new DouyinMicroAppClient(douyinOptions);
                var goodsList = new List<AppsTradeCreateOrderV2Request.Types.Goods>();
                // One goods entry of quantity 1 is sent. The order number serves as its goods id
                // and also as OutOrderNumber below.
                goodsList.Add(new AppsTradeCreateOrderV2Request.Types.Goods
                {
                    Quantity = 1,
                    GoodsIdType = 2,
                    GoodsId = input.OrderNo,
                });
                var request = new AppsTradeCreateOrderV2Request
                {
                    GoodsList = goodsList,
                    TotalAmount = input.Amount,
                    OpenId = input.OpenId,
                    OutOrderNumber = input.OrderNo,
                    OrderEntrySchema = input.OrderEntrySchema
                };

                var response = await client.ExecuteAppsTradeCreateOrderV2Async(request);
                if (response.IsSuccessful())
                {
                    _logger.LogInformation("JSAPI 下单成功（状态码：{0}）。", response.GetRawStatus());
                    // Only the order id from the response data is returned, under the key
                    // order_id.
                    responseDto = new Dictionary<string, string> { ["order_id"] = response.Data.OrderId };

                    return responseDto;
                }
                else
                {
                    // A rejected order is logged with its status, error number and message but not
                    // thrown.
                    _logger.LogError("JSAPI 下单失败（状态码：{0}，错误代码：{1}，错误描述：{2}）。",
                        response.GetRawStatus(), response.ErrorNumber, response.ErrorMessage);
                    return responseDto;
                }
            }
            catch (Exception e)
            {
                // The exception is logged with its stack trace and rethrown unchanged, so callers
                // still see the BusinessException or request failure.
                _logger.LogError(e, "抖音支付 jsapi 下单出现异常");
                throw;
            }
        }

    }
}
