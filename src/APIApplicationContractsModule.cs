/*
 * Empty ABP module for the application contracts, with no configuration of its own.
 */
using Volo.Abp.Modularity;

namespace QuaviNia.XTime.DouYin.API;

public class APIApplicationContractsModule : AbpModule
{
}
