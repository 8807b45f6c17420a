// Stand-in for the request and response models of SKIT.FlurlHttpClient.ByteDance.MicroApp (not
// served): the members that the back end calls.
using SKIT.FlurlHttpClient;

namespace SKIT.FlurlHttpClient.ByteDance.MicroApp.Models;

public class AppsTokenV2Request
{
    public string? GrantType { get; set; }

    public string? AppId { get; set; }

    public string? AppSecret { get; set; }
}

public class AppsTokenV2Response : ResponseBase
{
    public string? AccessToken { get; set; }

    public string? ExpiresInRaw { get; set; }
}

public class AppsJsCode2SessionV2Request
{
    public string? AccessToken { get; set; }

    public string? AppId { get; set; }

    public string? AppSecret { get; set; }

    public string? Code { get; set; }

    public string? AnoymousCode { get; set; }
}

public class AppsJsCode2SessionV2Response : ResponseBase
{
    public static class Types
    {
        public class Data
        {
            public string OpenId { get; set; } = string.Empty;

            public string? UnionId { get; set; }
        }
    }

    public Types.Data? Data { get; set; }
}

public class AppsQrcodeCreateV1Request
{
    public static class Types
    {
        public class Color
        {
            public int R { get; set; }

            public int G { get; set; }

            public int B { get; set; }
        }
    }

    public string? AccessToken { get; set; }

    public string? AppId { get; set; }

    public string? AppName { get; set; }

    public Types.Color? BackgroundColor { get; set; }

    public string? EncodedPath { get; set; }

    public bool? IsCircleCode { get; set; }

    public Types.Color? LineColor { get; set; }

    public bool? RequireSetIcon { get; set; }

    public int? Width { get; set; }
}

public class AppsQrcodeCreateV1Response : ResponseBase
{
}

public class AppsTradeCreateOrderV2Request
{
    public static class Types
    {
        public class Goods
        {
            public int Quantity { get; set; }

            public int GoodsIdType { get; set; }

            public string? GoodsId { get; set; }
        }
    }

    public List<Types.Goods> GoodsList { get; set; } = new();

    public int TotalAmount { get; set; }

    public string? OpenId { get; set; }

    public string? OutOrderNumber { get; set; }

    public string? OrderEntrySchema { get; set; }
}

public class AppsTradeCreateOrderV2Response : ResponseBase
{
    public static class Types
    {
        public class Data
        {
            public string OrderId { get; set; } = string.Empty;
        }
    }

    public Types.Data? Data { get; set; }
}
