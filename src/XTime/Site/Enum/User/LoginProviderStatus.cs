/*
 * Status of a login provider; Normal, value zero, is its only member.
 */
namespace QuaviNia.XTime.Site.Enum.User;

public enum LoginProviderStatus
{
    Normal,
}
