/*
 * Describes the markets table, in which each row is a country group with its own prices. Rows are
 * keyed by Mandant, ShopId and MarketKey and sorted by ShopId, then MarketKey. A single factory
 * method builds the descriptor. CustomerAccessible is set, and every column carries a Hint worded
 * for the end user.
 */
namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors.Tables;

using global::VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;

/// <summary>
/// Beschreibt die Tabelle SC_Config_Market — Ländergruppen mit eigenen Preisen, denen
/// Kataloge zugeordnet werden. In Shopify eingerichtete Märkte erscheinen automatisch.
/// </summary>
public static class MarketDescriptor
{
    /// <summary>
    /// The columns fall into three groups. Mandant, ShopId and MarketKey form the identity and are
    /// not marked editable, which matches the MarketKey hint that the name can't be changed later.
    /// Name, CountryCodes and Enabled are editable. Enabled is the only one of these that is not
    /// nullable, so a market is always either active or inactive. Origin and ShopifyMarketId are
    /// neither editable nor identity parts, which fits their hints that the connector fills them.
    /// CountryCodes is free text of up to 512 characters, for example DE,AT,CH with 8 characters,
    /// and it has no ValuePattern.
    /// </summary>
    public static ConfigTableDescriptor Create() => new()
    {
        Key = "markets",
        TableName = "[dbo].[SC_Config_Market]",

        Caption = "Märkte",
        NavigationGroup = "Märkte & Kataloge",
        CustomerAccessible = true,

        SortColumns = ["ShopId", "MarketKey"],

        HelpText = "Ein Markt ist eine Ländergruppe, für die eigene Preise gelten sollen – zum Beispiel \"Schweiz\" oder \"EU\". Zu jedem Markt gehören ein oder mehrere Kataloge, die Sie unter \"Kataloge\" anlegen. Märkte, die bereits in Shopify eingerichtet wurden, erscheinen hier automatisch und sollten nicht geändert werden.",

        Columns =
        [
            new() { ColumnName = "Mandant", Caption = "Mandant", Kind = ConfigColumnKind.Integer, IsIdentityPart = true, LookupKey = "Mandant", Hint = "Die Firma in Sage, zu der der Markt gehört. Im Normalfall gibt es nur eine Auswahl." },
            new() { ColumnName = "ShopId", Caption = "Shop", Kind = ConfigColumnKind.Integer, IsIdentityPart = true, LookupKey = "Shop", Hint = "Der Shopify-Shop, für den der Markt gilt. Im Normalfall gibt es nur eine Auswahl." },

            new() { ColumnName = "MarketKey", Caption = "Kurzname", Kind = ConfigColumnKind.Text, IsIdentityPart = true, MaxLength = 100, Hint = "Frei wählbarer, kurzer Name zum Wiedererkennen, z. B. schweiz. Er wird nur intern verwendet – Ihre Kunden sehen im Shop den Namen. Er muss eindeutig sein und lässt sich später nicht mehr ändern." },
            new() { ColumnName = "Name", Caption = "Name", Kind = ConfigColumnKind.Text, IsEditable = true, IsNullable = true, MaxLength = 255, Hint = "Bezeichnung des Marktes, z. B. \"Schweiz\". Darf jederzeit geändert werden." },
            new() { ColumnName = "CountryCodes", Caption = "Länder", Kind = ConfigColumnKind.Text, IsEditable = true, IsNullable = true, MaxLength = 512, Hint = "Die Länder, die zu diesem Markt gehören – als zweistellige Länderkürzel, mit Komma getrennt. Beispiel: DE,AT,CH für Deutschland, Österreich und Schweiz." },
            new() { ColumnName = "Enabled", Caption = "Aktiv", Kind = ConfigColumnKind.Boolean, IsEditable = true, Hint = "Nur aktive Märkte werden an Shopify übertragen. Zum vorübergehenden Stilllegen den Haken entfernen, statt den Markt zu löschen." },
            new() { ColumnName = "Origin", Caption = "Herkunft", Kind = ConfigColumnKind.Text, Hint = "Zeigt an, ob der Markt hier angelegt wurde (\"Local\") oder aus Shopify übernommen wurde (\"Shopify\"). Wird automatisch gesetzt." },
            new() { ColumnName = "ShopifyMarketId", Caption = "Shopify-ID", Kind = ConfigColumnKind.Text, Hint = "Interne Kennung aus Shopify. Wird automatisch eingetragen, sobald der Markt übertragen wurde – bei einem neuen Markt ist das Feld noch leer." },
        ],
    };
}
