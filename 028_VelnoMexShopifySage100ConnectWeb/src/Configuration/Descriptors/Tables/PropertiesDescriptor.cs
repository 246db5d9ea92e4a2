/*
 * Describes the per-model property table that the connector fills, exposed with Update capability
 * only. Rows are identified by ModelName plus PropertyName, and DataType is read-only. The three
 * Boolean sync switches and the two provider names are editable. Rowversion is flagged
 * IsConcurrencyToken and typed as Text; it is the only column in these tables with that flag.
 */
namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors.Tables;

using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;

/// <summary>
/// Properties: nur UPDATE (kein Insert).
/// </summary>
public static class PropertiesDescriptor
{
    /// <summary>
    /// The key is fields while the SQL table is SC_Config_Properties, so for this table the
    /// descriptor key and the table name differ.
    /// </summary>
    public static ConfigTableDescriptor Create() => new()
    {
        Key = "fields",
        TableName = "[dbo].[SC_Config_Properties]",
        Caption = "Feldkonfiguration",
        NavigationGroup = "Struktur",
        Capabilities = ConfigTableCapabilities.Update,
        SortColumns = ["ModelName", "PropertyName"],
        HelpText = "Eigenschaften je Modell. Die Zeilen erzeugt der Connector automatisch; bearbeitbar sind nur die Synchronisations-Schalter und die Provider.",
        Columns =
        [
            new ConfigColumnDescriptor {
                // TransformationProvider and SourceProvider are nullable text of up to 255
                // characters with no lookup, so any provider name can be typed in.
                ColumnName = "ModelName", Caption = "Modell",
                Kind = ConfigColumnKind.Text, IsIdentityPart = true },
            new ConfigColumnDescriptor {
                ColumnName = "PropertyName", Caption = "Eigenschaft",
                Kind = ConfigColumnKind.Text, IsIdentityPart = true },
            new ConfigColumnDescriptor {
                ColumnName = "DataType", Caption = "Datentyp",
                Kind = ConfigColumnKind.Text },
            new ConfigColumnDescriptor {
                ColumnName = "Enabled", Caption = "Aktiv",
                Kind = ConfigColumnKind.Boolean, IsEditable = true },
            new ConfigColumnDescriptor {
                ColumnName = "NoUpdate", Caption = "Kein Update",
                Kind = ConfigColumnKind.Boolean, IsEditable = true },
            new ConfigColumnDescriptor {
                ColumnName = "ShopifyRequired", Caption = "Shopify-Pflicht",
                Kind = ConfigColumnKind.Boolean, IsEditable = true },
            new ConfigColumnDescriptor {
                ColumnName = "TransformationProvider", Caption = "Transformations-Provider",
                Kind = ConfigColumnKind.Text, IsEditable = true,
                IsNullable = true, MaxLength = 255 },
            new ConfigColumnDescriptor {
                ColumnName = "SourceProvider", Caption = "Quell-Provider",
                Kind = ConfigColumnKind.Text, IsEditable = true,
                IsNullable = true, MaxLength = 255 },
            new ConfigColumnDescriptor {
                ColumnName = "Rowversion", Caption = "Version",
                Kind = ConfigColumnKind.Text, IsConcurrencyToken = true }
        ]
    };
}
