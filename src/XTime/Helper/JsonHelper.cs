/*
 * Shared System.Text.Json wrapper with one options instance that matches property names
 * case-insensitively when reading.
 */
using System.Text.Json;

namespace QuaviNia.XTime.Helper;

public static class JsonHelper
{
    private static readonly JsonSerializerOptions Options = new() { PropertyNameCaseInsensitive = true };

    /// <summary>
    /// Null for null, empty or blank text.
    /// </summary>
    public static T? Deserialize<T>(string? json)
    {
        return string.IsNullOrWhiteSpace(json) ? default : JsonSerializer.Deserialize<T>(json, Options);
    }

    public static string SerializeObject(object? value)
    {
        // Names are written as declared, since the options set no naming policy.
        return JsonSerializer.Serialize(value, Options);
    }
}
