/*
 * Empty ABP module for the domain layer, with no configuration of its own.
 */
using Volo.Abp.Modularity;

namespace QuaviNia.XTime.DouYin.API;

public class APIDomainModule : AbpModule
{
}
