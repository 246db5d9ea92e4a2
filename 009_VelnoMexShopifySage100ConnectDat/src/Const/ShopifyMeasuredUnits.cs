/*
 * Holds the unit codes as listed and answers, ignoring case and surrounding whitespace, whether a
 * unit is one of them and what its listed spelling is.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Const;

public static class ShopifyMeasuredUnits
{
    // Maßeinheiten, die Shopify kennt
    public static readonly IReadOnlyList<string> All =
    [
        "ML", "CL", "L", "M3", "FLOZ", "PT", "QT", "GAL",
        "MG", "G", "KG", "OZ", "LB",
        "MM", "CM", "M", "IN", "FT", "YD",
        "M2", "FT2",
        "ITEM"
    ];

    private static readonly HashSet<string> Supported = new(All, StringComparer.OrdinalIgnoreCase);

    public static bool IsSupported(string? unit)
        => !string.IsNullOrWhiteSpace(unit) && Supported.Contains(unit.Trim());

    // liefert die kanonische Schreibweise oder null
    public static string? Canonical(string? unit)
    {
        if (string.IsNullOrWhiteSpace(unit)) return null;
        // HashSet.TryGetValue returns the stored element, so " kg" yields "KG" as written in All.
        // Null, blank or unknown input yields null.
        return Supported.TryGetValue(unit.Trim(), out var canonical) ? canonical : null;
    }
}
