using System.Globalization;
using System.Linq;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Metafield;

/// <summary>
/// The name a definition carries in the admin and in the language editor.
/// </summary>
internal static class MetafieldDefinitionNaming
{
    /// <summary>
    /// The key with the first letter of each word capitalised and the separators turned
    /// into spaces. "age_restricted" becomes "Age Restricted".
    /// </summary>
    /// <remarks>
    /// A key without any word in it is returned unchanged.
    /// </remarks>
    public static string ToDisplayName(string metafieldKey)
    {
        string[] words = metafieldKey
            .Replace('_', ' ')
            .Replace('-', ' ')
            .Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        if (words.Length == 0)
        {
            return metafieldKey;
        }

        return string.Join(' ', words.Select(word => char.ToUpper(word[0], CultureInfo.InvariantCulture) + word[1..]));
    }
}
