/*
 * Base class for this module's application services, pointing localization at APIResource and
 * object mapping at APIApplicationModule's mapper context.
 */
using QuaviNia.XTime.DouYin.API.Localization;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.DouYin.API;

/* Inherit your application services from this class.
 */
public abstract class APIAppService : ApplicationService
{
    protected APIAppService()
    {
        LocalizationResource = typeof(APIResource);
        ObjectMapperContext = typeof(APIApplicationModule);
    }
}
