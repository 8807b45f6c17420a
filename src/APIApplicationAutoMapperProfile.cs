using AutoMapper;

namespace QuaviNia.XTime.DouYin.API;

/// <summary>
/// Empty profile; mappings added here are picked up by the module's AddMaps scan and validated at
/// startup.
/// </summary>
public class APIApplicationAutoMapperProfile : Profile
{
    public APIApplicationAutoMapperProfile()
    {
        /* You can configure your AutoMapper mapping configuration here.
         * Alternatively, you can split your mapping configurations
         * into multiple profile classes for a better organization. */
    }
}
