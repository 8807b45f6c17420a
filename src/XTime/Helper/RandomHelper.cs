using System.Security.Cryptography;

namespace QuaviNia.XTime.Helper;

public static class RandomHelper
{
    private const string Letters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";

    /// <summary>
    /// Random letters, and digits too where useNumbers is true.
    /// </summary>
    public static string RandomStr(int length, bool useNumbers)
    {
        return RandomNumberGenerator.GetString(useNumbers ? Letters + "0123456789" : Letters, length);
    }
}
