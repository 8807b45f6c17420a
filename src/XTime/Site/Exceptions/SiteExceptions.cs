/*
 * Business exceptions for missing data, bad parameter values and a wrong status; each puts the
 * given name into its message and carries a fixed Site error code.
 */
using Volo.Abp;

namespace QuaviNia.XTime.Site.Exceptions;

public class DataNotExistsErrorException : BusinessException
{
    public DataNotExistsErrorException(string name) : base("Site:DataNotExists", $"{name} 数据不存在")
    {
    }
}

public class ParameterValueErrorException : BusinessException
{
    public ParameterValueErrorException(string name) : base("Site:ParameterValueError", $"{name} 参数值错误")
    {
    }
}

public class StatusErrorException : BusinessException
{
    public StatusErrorException(string name) : base("Site:StatusError", $"{name} 状态错误")
    {
    }
}
