/*
 * Describes the table that assigns a Sage sales document type per Mandant, shop, Shopify customer
 * group and language. Create returns the descriptor. Every column except Belegart is an identity
 * part. Belegart is the only editable column, holds up to 3 characters and is chosen through the
 * DocumentType lookup.
 */
namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors.Tables;

using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;

/// <summary>
/// Belegart-Zuordnung (KHKVKBelegarten.Kennzeichen).
/// </summary>
public static class OrderTypeMappingDescriptor
{
    /// <summary>
    /// IdentityMode is PrimaryKey here, as in the payment-terms and carrier tables. Sorting uses
    /// only Mandant and ShopId.
    /// </summary>
    public static ConfigTableDescriptor Create() => new()
    {
        Key = "document-types",
        TableName = "[dbo].[SC_Config_OrderTypeMapping]",
        Caption = "Belegarten-Zuordnung",
        NavigationGroup = "Bestellungen (Shop → ERP)",
        IdentityMode = ConfigRowIdentityMode.PrimaryKey,
        SortColumns = ["Mandant", "ShopId"],
        HelpText =
            "Belegart (ERP): KHKVKBelegarten (Kennzeichen). " +
            "CustomerGroupId und ShopId stammen aus Shopify. " +
            "Hinweis: Das Feld LanguageId ist wegen eines bekannten Typkonflikts derzeit nur lesbar.",
        Columns =
        [
            new ConfigColumnDescriptor {
                // ShopId has no lookup in this table, unlike in the other order tables, so it is
                // entered as a plain number. CustomerGroupId is a nullable identity part, and by
                // its hint the value 0 stands for the standard group.
                ColumnName = "Mandant", Caption = "Mandant",
                Kind = ConfigColumnKind.Integer, IsIdentityPart = true,
                LookupKey = "Mandant" },
            new ConfigColumnDescriptor {
                ColumnName = "ShopId", Caption = "Shop",
                Kind = ConfigColumnKind.Integer,
                IsIdentityPart = true },
            new ConfigColumnDescriptor {
                ColumnName = "CustomerGroupId", Caption = "Shopify-Kundengruppe",
                Kind = ConfigColumnKind.Integer, IsIdentityPart = true,
                IsNullable = true, Hint = "0 = Standard" },
            new ConfigColumnDescriptor {
                ColumnName = "LanguageId", Caption = "Sprache-ID (nur lesbar)",
                Kind = ConfigColumnKind.Integer, IsIdentityPart = true,
                IsNullable = true,
                Hint = "Bekannter Defekt: Spalte ist smallint, wird aber als Locale gelesen — nicht bearbeitbar." },
            new ConfigColumnDescriptor {
                ColumnName = "Belegart", Caption = "Belegart (ERP)",
                Kind = ConfigColumnKind.Text,
                IsEditable = true, MaxLength = 3,
                LookupKey = "DocumentType" }
        ]
    };
}
