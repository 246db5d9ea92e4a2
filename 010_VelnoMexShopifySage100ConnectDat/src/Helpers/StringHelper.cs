/*
 * Small string utilities: ordinal equality checks, a fallback for empty strings, a short
 * identifier derived from a model name, JSON serialisation through Newtonsoft.Json, and a string
 * hash that does not vary between process runs.
 */
using VelnoMex.Harness.Tasks;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Text;

namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Helpers;

public static class StringHelper
{
    public static bool AreEqual(string? value1, string? value2, bool ignoreCase)
    {
        if (ignoreCase)
        {
            return String.Compare(value1, value2, StringComparison.OrdinalIgnoreCase) == 0;
        }

        return String.Compare(value1, value2, StringComparison.Ordinal) == 0;
    }

    /// <summary>
    /// Defaults to a case-insensitive ordinal comparison.
    /// </summary>
    public static bool AreEqual(string? value1, string? value2)
    {
        return AreEqual(value1, value2, true);
    }

    public static string? NotEmptyOrSecond(string? value1, string? value2)
    {
        if (!String.IsNullOrEmpty(value1))
        {
            return value1;
        }
        return value2;
    }

    /// <summary>
    /// Concatenates the ASCII byte sum, masked to 0..255, as two hex digits with the first two and
    /// last two characters. For example, "Order" sums to 508, which masks to 252, giving FCOrer.
    /// Names shorter than two characters throw from Substring.
    /// </summary>
    public static string GenerateModelWinId(string modelName)
    {
        var bytes = Encoding.ASCII.GetBytes(modelName);
        var value = bytes
            .Aggregate(0, (current, b) => current + b) & 0xFF;
        return value.ToString("X2")
#pragma warning disable CA1307 // Specify StringComparison
            + modelName.Substring(0, 2)
            + modelName.Substring(modelName.Length - 2);
#pragma warning restore CA1307 // Specify StringComparison
    }

    public static string SerializeToJsonString<T>(this T value)
    {
        return JsonConvert.SerializeObject(value);
    }

    /// <summary>
    /// Runs two multiply-by-33-and-XOR accumulators, one over even and one over odd character
    /// positions, and combines them. Unlike string.GetHashCode, the result depends only on the
    /// characters.
    /// </summary>
    public static int GetDeterministicHashCode(string str)
    {
        int hash1 = (5381 << 16) + 5381;
        int hash2 = hash1;

        for (int i = 0; i < str.Length; i += 2)
        {
            hash1 = ((hash1 << 5) + hash1) ^ str[i];
            if (i == str.Length - 1)
            {
                break;
            }
            hash2 = ((hash2 << 5) + hash2) ^ str[i + 1];
        }

        return hash1 + (hash2 * 1566083941);
    }
}
