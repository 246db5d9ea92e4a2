/*
 * Catalogues the allowed targets for additional import fields with German display texts, the ERP
 * table and the Sage class for each target, and the permitted sources and error behaviours. Both
 * Find methods look a target key up in case-insensitive dictionaries and return null for a null or
 * unknown key instead of throwing. ErpTables covers all seven targets in All, but SageClasses
 * holds only five, so the surcharge and shipping-cost targets resolve to a table and to no class.
 * No code ties the list keys to the dictionary keys, so a new target must be added to each one by
 * hand.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Const;

public static class AdditionalFieldTargets
{
    /// <summary>
    /// These two constants repeat the first two keys of Sources as separate strings, so renaming a
    /// source means changing both places.
    /// </summary>
    public const string SourceOrderMetafield    = "OrderMetafield";
    public const string SourceCustomerMetafield = "CustomerMetafield";

    // die für den Import zulässigen Ziele. OrderAddress liest aus derselben Belegtabelle wie Order
    public static readonly IReadOnlyList<KeyValuePair<string, string>> All =
    [
        new("Order",              "Beleg"),
        new("OrderAddress",       "Beleg (aus der Lieferadresse)"),
        new("OrderPosition",      "Belegposition"),
        new("OrderSurcharge",     "Belegzuschlag"),
        new("OrderShippingCosts", "Versandkosten"),
        new("Customer",           "Kontokorrent"),
        new("CustomerAddress",    "Adresse des Kontokorrenten (nur bei Neuanlage)")
    ];

    // die ERP-Tabelle je Ziel
    public static readonly IReadOnlyDictionary<string, string> ErpTables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        ["Order"]              = "KHKVKBelege",
        ["OrderAddress"]       = "KHKVKBelege",
        ["OrderPosition"]      = "KHKVKBelegePositionen",
        ["OrderSurcharge"]     = "KHKVKBelegeZuschlaege",
        ["OrderShippingCosts"] = "KHKVKBelegeZuschlaege",
        ["Customer"]           = "KHKKontokorrent",
        ["CustomerAddress"]    = "KHKAdressen"
    };

    // die Sage-Klasse je Ziel
    public static readonly IReadOnlyDictionary<string, string> SageClasses = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        ["Order"]           = "VKBeleg",
        ["OrderAddress"]    = "VKBeleg",
        ["OrderPosition"]   = "VKBelegPosition",
        ["Customer"]        = "Kontokorrent",
        ["CustomerAddress"] = "Adresse"
    };

    /// <summary>
    /// Example: FindErpTable("orderShippingCosts") yields "KHKVKBelegeZuschlaege" through the
    /// case-insensitive comparer. FindErpTable(null) yields null because the null check
    /// short-circuits before TryGetValue, which would throw on a null key.
    /// </summary>
    public static string? FindErpTable(string? targetModel)
        => targetModel is not null && ErpTables.TryGetValue(targetModel, out var table) ? table : null;

    /// <summary>
    /// Example: FindSageClass("OrderAddress") gives "VKBeleg", the same as Order, matching their
    /// shared ERP table. FindSageClass("OrderSurcharge") gives null.
    /// </summary>
    public static string? FindSageClass(string? targetModel)
        => targetModel is not null && SageClasses.TryGetValue(targetModel, out var name) ? name : null;

    public static readonly IReadOnlyList<KeyValuePair<string, string>> Sources =
    [
        new("OrderMetafield",    "Metafeld der Bestellung (namespace.key)"),
        new("CustomerMetafield", "Metafeld des Kunden (namespace.key)"),
        new("LineItemAttribute", "Eigenschaft der Bestellposition (nur Belegposition)"),
        new("OrderProperty",     "Feld der Bestellung (Eigenschaft im Bestellmodell)"),
        new("Extension",         "Wert aus einer Erweiterung")
    ];

    public static readonly IReadOnlyList<KeyValuePair<string, string>> ErrorBehaviours =
    [
        new("Warn",   "Melden, Beleg trotzdem anlegen"),
        new("Fail",   "Bestellung nicht importieren"),
        new("Ignore", "Übergehen")
    ];
}
