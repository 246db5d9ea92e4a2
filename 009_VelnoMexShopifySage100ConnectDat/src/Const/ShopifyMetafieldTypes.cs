/*
 * Lists the metafield value types as key and German display text, and checks a given value type
 * against the keys.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Const;

/// Metafeld-Werttypen, die Shopify bei benutzerdefinierten Metafeld-Definitionen anbietet.
public static class ShopifyMetafieldTypes
{
    public static readonly IReadOnlyList<KeyValuePair<string, string>> Supported =
    [
        new("single_line_text_field",  "Text, einzeilig (single_line_text_field)"),
        new("multi_line_text_field",   "Text, mehrzeilig (multi_line_text_field)"),
        new("date",                    "Datum (date)"),
        new("date_time",               "Datum mit Uhrzeit (date_time)"),
        new("number_integer",          "Ganze Zahl (number_integer)"),
        new("number_decimal",          "Dezimalzahl (number_decimal)"),
        new("boolean",                 "Ja/Nein (boolean)"),
        new("url",                     "Adresse (url)")
    ];

    /// <summary>
    /// Trims the input and compares it with each key while ignoring case, so " Boolean" is
    /// accepted. Null or blank input is rejected before the scan. Unlike
    /// ShopifyMeasuredUnits.Canonical, nothing here returns the listed spelling.
    /// </summary>
    public static bool IsSupported(string? valueType)
        => !string.IsNullOrWhiteSpace(valueType)
           && Supported.Any(entry => entry.Key.Equals(valueType.Trim(), StringComparison.OrdinalIgnoreCase));
}
