/*
 * Describes the locale mapping table, which pairs a shop locale with an ERP language code and a
 * Mandant. One factory method returns the descriptor, and rows sort by ShopId and then Locale.
 */
namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors.Tables;

using global::VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;

/// <summary>
/// Beschreibt die Tabelle SC_Config_LocaleMappings — ordnet eine Shopify-Locale ein
/// Sprachkürzel und einen Mandanten zu. Zuordnungen werden angelegt oder gelöscht, nicht bearbeitet.
/// </summary>
public static class LocaleMappingsDescriptor
{
    /// <summary>
    /// All four columns are key parts and none is editable, which fits the Create and Delete
    /// capability. To change any value of a mapping, you delete the row and add a new one.
    /// MaxLength 5 fits a locale such as de-DE exactly, since it is five characters. Sprache holds
    /// at most 2 characters.
    /// </summary>
    public static ConfigTableDescriptor Create() => new()
    {
        Key = "languages",
        TableName = "[dbo].[SC_Config_LocaleMappings]",

        Caption = "Sprach-Zuordnung",
        NavigationGroup = "Bestellungen (Shop → ERP)",

        Capabilities = ConfigTableCapabilities.Create | ConfigTableCapabilities.Delete,

        SortColumns = ["ShopId", "Locale"],

        HelpText = "Sprache (ERP): KHKGruppen (Typ 2). Mandant: KHKMandanten. Locale ist die Shopify-Locale in exakter Schreibweise (z. B. de-DE). Eine Zuordnung wird angelegt oder gelöscht, nicht bearbeitet.",

        Columns =
        [
            new() { ColumnName = "ShopId", Caption = "Shop", Kind = ConfigColumnKind.Integer, IsIdentityPart = true },
            new() { ColumnName = "Locale", Caption = "Shopify-Locale", Kind = ConfigColumnKind.Text, IsIdentityPart = true, MaxLength = 5, Hint = "z. B. de-DE" },
            new() { ColumnName = "Sprache", Caption = "Sprache (ERP)", Kind = ConfigColumnKind.Text, IsIdentityPart = true, MaxLength = 2, LookupKey = "Language" },
            new() { ColumnName = "Mandant", Caption = "Mandant", Kind = ConfigColumnKind.Integer, IsIdentityPart = true, LookupKey = "Mandant" },
        ],
    };
}
