/*
 * Creates a pay order and returns string pairs, or null.
 */
using QuaviNia.XTime.DouYin.API.Pay.App.Dtos;

namespace QuaviNia.XTime.DouYin.API.Pay;

public interface IPayAppService
{
    Task<IDictionary<string, string>?> CreateOrderByJsapiAsync(CreatePayOrderRequestDto input);
}
