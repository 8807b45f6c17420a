/*
 * Kinds of mystery code; invitations look codes up by the Personal kind.
 */
namespace QuaviNia.XTime.Site.Enum.MysteryCode;

public enum MysteryCodeType
{
    Personal,
}
