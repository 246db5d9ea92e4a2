/*
 * Describes the structure table of key definitions per model, which the connector supplies.
 * Capabilities is Update only, and rows are identified by ModelName alone. PrimaryKeyOfficeLine is
 * shown read-only, and only the four cache size and timeout integers carry IsEditable.
 */
namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors.Tables;

using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;

/// <summary>
/// Schlüsseldefinitionen: vom Connector vorgegeben, nur Cache-Parameter änderbar.
/// </summary>
public static class PrimaryKeyDefinitionsDescriptor
{
    /// <summary>
    /// The two timeout columns are in seconds, per their captions. No column sets a range, so
    /// nothing in this descriptor rules out zero or negative sizes or timeouts.
    /// </summary>
    public static ConfigTableDescriptor Create() => new()
    {
        Key = "primary-keys",
        TableName = "[dbo].[SC_Config_PrimaryKeyDefinitions]",
        Caption = "Schlüsseldefinitionen",
        NavigationGroup = "Struktur",
        Capabilities = ConfigTableCapabilities.Update,
        SortColumns = ["ModelName"],
        HelpText = "Diese Definitionen gibt der Connector vor. Bearbeitbar sind nur die Cache-Größen und -Zeitlimits.",
        Columns =
        [
            new ConfigColumnDescriptor {
                // ModelName is the only identity part, so each model has exactly one row. It is
                // neither editable nor tied to a lookup.
                ColumnName = "ModelName", Caption = "Modell",
                Kind = ConfigColumnKind.Text, IsIdentityPart = true },
            new ConfigColumnDescriptor {
                ColumnName = "PrimaryKeyOfficeLine", Caption = "ERP-Schlüssel",
                Kind = ConfigColumnKind.Text },
            new ConfigColumnDescriptor {
                ColumnName = "KeyCacheSize", Caption = "Key-Cache-Größe",
                Kind = ConfigColumnKind.Integer, IsEditable = true },
            new ConfigColumnDescriptor {
                ColumnName = "KeyCacheTimeout", Caption = "Key-Cache-Timeout (s)",
                Kind = ConfigColumnKind.Integer, IsEditable = true },
            new ConfigColumnDescriptor {
                ColumnName = "SearchCacheSize", Caption = "Such-Cache-Größe",
                Kind = ConfigColumnKind.Integer, IsEditable = true },
            new ConfigColumnDescriptor {
                ColumnName = "SearchCacheTimeout", Caption = "Such-Cache-Timeout (s)",
                Kind = ConfigColumnKind.Integer, IsEditable = true }
        ]
    };
}
