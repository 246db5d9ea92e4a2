/*
 * Describes the table of configured shops, with one row per ShopId and Mandant, exposed with
 * Update capability only. Label and ApiUrl are editable, and CreatedAt is a read-only DateTime.
 * Credentials are kept in the service configuration under shopApiMapping, so an extra shop needs
 * both a row here and an entry there.
 */
namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors.Tables;

using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;

/// <summary>
/// Shops: verzeichnet die konfigurierten Shops.
/// </summary>
public static class ShopsDescriptor
{
    /// <summary>
    /// Label is for display only. Per the help text, when Label is empty the host part of ApiUrl is
    /// shown in its place.
    /// </summary>
    public static ConfigTableDescriptor Create() => new()
    {
        Key = "shops",
        TableName = "[dbo].[SC_Config_Shops]",
        Caption = "Shops",
        NavigationGroup = "Struktur",
        Capabilities = ConfigTableCapabilities.Update,
        SortColumns = ["ShopId", "Mandant"],
        HelpText = "Die eingerichteten Shops. Die Zugangsdaten stehen NICHT hier, sondern in der Konfiguration des Dienstes (shopApiMapping); ein weiterer Shop braucht beides. Die Bezeichnung ist frei wählbar und dient nur der Anzeige – bleibt sie leer, wird der Host der API-URL angezeigt.",
        Columns =
        [
            new ConfigColumnDescriptor {
                // ShopId and Mandant have no lookup here, unlike in the mapping tables, so they
                // appear as plain integers. ApiUrl is limited to 200 characters and Label to 100.
                ColumnName = "ShopId", Caption = "Shop",
                Kind = ConfigColumnKind.Integer, IsIdentityPart = true },
            new ConfigColumnDescriptor {
                ColumnName = "Mandant", Caption = "Mandant",
                Kind = ConfigColumnKind.Integer, IsIdentityPart = true },
            new ConfigColumnDescriptor {
                ColumnName = "Label", Caption = "Bezeichnung",
                Kind = ConfigColumnKind.Text, IsEditable = true,
                MaxLength = 100 },
            new ConfigColumnDescriptor {
                ColumnName = "ApiUrl", Caption = "API-URL",
                Kind = ConfigColumnKind.Text, IsEditable = true,
                MaxLength = 200 },
            new ConfigColumnDescriptor {
                ColumnName = "CreatedAt", Caption = "Angelegt",
                Kind = ConfigColumnKind.DateTime }
        ]
    };
}
