/*
 * Describes the customer group mapping table through a single factory that returns a
 * ConfigTableDescriptor holding the table name, caption, navigation group, help text and one entry
 * per column with its kind, length and lookup key. Rows are keyed by Mandant, ShopId and
 * CustomerGroupId together. The sort order uses the same three columns, so rows for one Mandant
 * and shop stay next to each other.
 */
namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors.Tables;

using global::VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;

/// <summary>
/// Beschreibt die Tabelle SC_Config_CustomerGroupMapping — die Zuordnung einer Shopify-Kundengruppe
/// je Mandant und Shop zu Kontovorlage, Kundengruppe, Preisliste, Zahlungskondition und Währung im ERP.
/// </summary>
public static class CustomerGroupMappingDescriptor
{
    /// <summary>
    /// Each call builds a fresh descriptor, so callers never share one instance through this
    /// method. The three key columns are the only ones without IsEditable. Every other column is
    /// editable and nullable, so a mapping row can leave any ERP value empty. MaxLength caps text
    /// input: PaymentCondition and CustomerGroup take 10 characters, and CustomerTemplate and
    /// CurrencyCode take 30. Mandant, AccountType, PaymentCondition, CustomerGroup, PriceList and
    /// CurrencyCode carry a LookupKey. ShopId and CustomerGroupId carry none and are plain
    /// integers.
    /// </summary>
    public static ConfigTableDescriptor Create() => new()
    {
        Key = "customer-groups",
        TableName = "[dbo].[SC_Config_CustomerGroupMapping]",

        Caption = "Kundengruppen-Zuordnung",
        NavigationGroup = "Bestellungen (Shop → ERP)",
        HelpText = "Kundengruppe: KHKGruppen (Typ 11, mandantenabhängig). Preisliste: KHKPreislisten (aktiv). Zahlungskondition: KHKZahlungskonditionen. Währung: KHKWaehrungen. CustomerGroupId 0 ist die Standardzuordnung.",

        SortColumns = ["Mandant", "ShopId", "CustomerGroupId"],

        Columns =
        [
            new() { ColumnName = "Mandant", Caption = "Mandant", Kind = ConfigColumnKind.Integer, IsIdentityPart = true, LookupKey = "Mandant" },
            new() { ColumnName = "ShopId", Caption = "Shop", Kind = ConfigColumnKind.Integer, IsIdentityPart = true },
            new() { ColumnName = "CustomerGroupId", Caption = "Shopify-Kundengruppe", Kind = ConfigColumnKind.Integer, IsIdentityPart = true, Hint = "0 = Standard" },
            new() { ColumnName = "CustomerTemplate", Caption = "Kontovorlage", Kind = ConfigColumnKind.Text, IsEditable = true, IsNullable = true, MaxLength = 30, Hint = "Sage-Kontonummernmaske, z. B. 2******" },
            new() { ColumnName = "AccountType", Caption = "Kontoart", Kind = ConfigColumnKind.Integer, IsEditable = true, IsNullable = true, LookupKey = "AccountType" },
            new() { ColumnName = "SummaryAccount", Caption = "Sammelkonto", Kind = ConfigColumnKind.Boolean, IsEditable = true, IsNullable = true },
            new() { ColumnName = "PaymentCondition", Caption = "Zahlungskondition", Kind = ConfigColumnKind.Text, IsEditable = true, IsNullable = true, MaxLength = 10, LookupKey = "PaymentTerm" },
            new() { ColumnName = "CustomerGroup", Caption = "Kundengruppe (ERP)", Kind = ConfigColumnKind.Text, IsEditable = true, IsNullable = true, MaxLength = 10, LookupKey = "CustomerGroup" },
            new() { ColumnName = "PartialShipment", Caption = "Teillieferung", Kind = ConfigColumnKind.Boolean, IsEditable = true, IsNullable = true },
            new() { ColumnName = "PriceList", Caption = "Preisliste", Kind = ConfigColumnKind.Integer, IsEditable = true, IsNullable = true, LookupKey = "PriceList" },
            new() { ColumnName = "FeeFlag", Caption = "Bruttopreise", Kind = ConfigColumnKind.Boolean, IsEditable = true, IsNullable = true },
            new() { ColumnName = "CurrencyCode", Caption = "Währung", Kind = ConfigColumnKind.Text, IsEditable = true, IsNullable = true, MaxLength = 30, LookupKey = "Currency" },
        ],
    };
}
