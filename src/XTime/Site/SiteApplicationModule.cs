/*
 * Empty ABP module for the site layer, configuring nothing itself.
 */
using Volo.Abp.Modularity;

namespace QuaviNia.XTime.Site;

public class SiteApplicationModule : AbpModule
{
}
