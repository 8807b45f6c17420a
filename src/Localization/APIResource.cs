/*
 * Empty marker type naming the API's localization resource.
 */
namespace QuaviNia.XTime.DouYin.API.Localization;

public class APIResource
{
}
