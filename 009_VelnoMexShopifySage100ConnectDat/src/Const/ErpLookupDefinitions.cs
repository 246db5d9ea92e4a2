/*
 * Maps a lookup key to a LookupDefinition for a selection list. Each definition gives, as SQL
 * Server expression fragments, the table, the value and label expressions, fixed column filters,
 * the sort expression and scope flags. The definitions are built once in a static case-insensitive
 * dictionary and handed out by Find. Nothing here runs a query, so the code that consumes a
 * definition decides how the flags and fragments are applied. The first block reads ERP tables,
 * several of them the shared group table told apart only by a Typ filter. The second block reads
 * SC_Config tables and sys.tables.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Const;

/// Quell-Tabellen der ERP-Trefferlisten (Gruppenart, Land, Währung, Steuerklasse, ...). Je Verwendung
/// gelten andere Filter und Anzeigeformate.
public static class ErpLookupDefinitions
{
    /// <summary>
    /// Five entries read this one table and differ only in the Typ value of their filter, so
    /// another group kind takes a new Typ filter rather than a new table.
    /// </summary>
    private const string GroupTable = "KHKGruppen";

    /// <summary>
    /// Numeric keys are wrapped in CAST(... AS varchar(10)) so that the value expression comes out
    /// as text, and labels that join such a key with text apply the same cast before the plus sign.
    /// The Shop label shows the null handling: ShopId 3 with Label "Main" gives "3 - Main". An
    /// empty Label becomes NULL through NULLIF, and ' - ' + NULL stays NULL under SQL Server's
    /// default concatenation, so ISNULL falls back to ' - ' + ApiUrl. If ApiUrl is also NULL, the
    /// label is just "3". OrderByExpression "1" is a column position, so it depends on the order in
    /// which the consumer puts value and label into the select list.
    /// </summary>
    private static readonly Dictionary<string, LookupDefinition> Definitions = new(StringComparer.OrdinalIgnoreCase)
    {
        ["CustomerGroup"] = new LookupDefinition { TableName = GroupTable, ValueExpression = "Gruppe", LabelExpression = "Bezeichnung + ' (' + Gruppe + ')'", Filters = new Dictionary<string, object?> { ["Typ"] = 11 }, IsTenantScoped = true, OrderByExpression = "Bezeichnung" },
        ["Language"]      = new LookupDefinition { TableName = GroupTable, ValueExpression = "Gruppe", LabelExpression = "Bezeichnung", Filters = new Dictionary<string, object?> { ["Typ"] = 2 }, OrderByExpression = "Bezeichnung" },
        ["Country"]       = new LookupDefinition { TableName = GroupTable, ValueExpression = "Gruppe", LabelExpression = "Bezeichnung + ' (' + Gruppe + ')'", Filters = new Dictionary<string, object?> { ["Typ"] = 6 }, OrderByExpression = "Bezeichnung" },
        ["DispatchType"]  = new LookupDefinition { TableName = GroupTable, ValueExpression = "Gruppe", LabelExpression = "Bezeichnung", Filters = new Dictionary<string, object?> { ["Typ"] = 40008 }, IsTenantScoped = true, OrderByExpression = "Bezeichnung" },
        ["DeliveryTerm"]  = new LookupDefinition { TableName = GroupTable, ValueExpression = "Gruppe", LabelExpression = "Bezeichnung", Filters = new Dictionary<string, object?> { ["Typ"] = 40011 }, IsTenantScoped = true, OrderByExpression = "Bezeichnung" },
        ["TaxClass"]      = new LookupDefinition { TableName = "KHKSteuerklassen", ValueExpression = "CAST(Steuerklasse AS varchar(10))", LabelExpression = "Bezeichnung + ' (' + CAST(Steuerklasse AS varchar(10)) + ')'", Filters = new Dictionary<string, object?> { ["Land"] = "*" }, OrderByExpression = "Steuerklasse" },
        ["TaxationType"]  = new LookupDefinition { TableName = "KHKBesteuerungsarten", ValueExpression = "CAST(Nummer AS varchar(10))", LabelExpression = "Bezeichnung + ' (' + Kurzbezeichnung + ')'", OrderByExpression = "Nummer" },
        ["Surcharge"]     = new LookupDefinition { TableName = "KHKZuschlagsarten", ValueExpression = "CAST(ZuschlagID AS varchar(10))", LabelExpression = "Zuschlagsart", IsTenantScoped = true, OrderByExpression = "Zuschlagsart" },
        ["PaymentTerm"]   = new LookupDefinition { TableName = "KHKZahlungskonditionen", ValueExpression = "Zahlungskond", LabelExpression = "Bezeichnung", OrderByExpression = "Bezeichnung" },
        ["PriceList"]     = new LookupDefinition { TableName = "KHKPreislisten", ValueExpression = "CAST(ID AS varchar(10))", LabelExpression = "Bezeichnung", IsTenantScoped = true, ActiveColumn = "Aktiv", OrderByExpression = "Bezeichnung" },
        ["DiscountList"]  = new LookupDefinition { TableName = "KHKRabattlisten", ValueExpression = "CAST(ID AS varchar(10))", LabelExpression = "Bezeichnung", IsTenantScoped = true, ActiveColumn = "Aktiv", OrderByExpression = "Bezeichnung" },
        ["Currency"]      = new LookupDefinition { TableName = "KHKWaehrungen", ValueExpression = "WKz", LabelExpression = "Bezeichnung", ObsoleteMarkerColumn = "Beitrittsdatum", OrderByExpression = "WKz" },
        ["DocumentType"]  = new LookupDefinition { TableName = "KHKVKBelegarten", ValueExpression = "Kennzeichen", LabelExpression = "Bezeichnung", OrderByExpression = "Kennzeichen" },

        ["Mandant"]          = new LookupDefinition { TableName = "KHKMandanten", ValueExpression = "CAST(Mandant AS varchar(10))", LabelExpression = "CAST(Mandant AS varchar(10))", IsDistinct = true, OrderByExpression = "1" },
        ["ModelName"]        = new LookupDefinition { TableName = "SC_Config_Properties", ValueExpression = "ModelName", LabelExpression = "ModelName", IsDistinct = true, OrderByExpression = "1" },
        ["Market"]           = new LookupDefinition { TableName = "SC_Config_Market", ValueExpression = "CAST(MarketId AS varchar(10))", LabelExpression = "ISNULL(Name, MarketKey)", IsTenantScoped = true, IsShopScoped = true, OrderByExpression = "ISNULL(Name, MarketKey)" },
        ["Catalog"]          = new LookupDefinition { TableName = "SC_Config_Catalog", ValueExpression = "CAST(CatalogId AS varchar(10))", LabelExpression = "ISNULL(Title, CatalogKey)", IsTenantScoped = true, OrderByExpression = "ISNULL(Title, CatalogKey)" },
        ["ErpSourceTable"]   = new LookupDefinition { TableName = "sys.tables", ValueExpression = "[name]", LabelExpression = "[name]", Filters = new Dictionary<string, object?> { ["is_ms_shipped"] = 0 }, IsDistinct = true, OrderByExpression = "1" },
        ["ShopifyCarrier"]   = new LookupDefinition { TableName = "SC_Config_ShopifyCarrier", ValueExpression = "[Name]", LabelExpression = "[Name]", OrderByExpression = "[Region], [Name]" },
        ["Shop"] = new LookupDefinition { TableName = "SC_Config_Shops", ValueExpression = "CAST(ShopId AS varchar(10))", LabelExpression = "CAST(ShopId AS varchar(10)) + ISNULL(' - ' + NULLIF(Label, ''), ISNULL(' - ' + ApiUrl, ''))", IsTenantScoped = true, OrderByExpression = "ShopId" }
    };

    /// <summary>
    /// An unknown key yields null, and "country" finds the same entry as "Country". A null key
    /// throws from the dictionary rather than returning null, unlike the null-guarded Find methods
    /// in AdditionalFieldTargets.
    /// </summary>
    public static LookupDefinition? Find(string lookupKey)
        => Definitions.GetValueOrDefault(lookupKey);
}
