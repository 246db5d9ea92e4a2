/*
 * Describes the table that names, per model, Mandant and shop, the ERP table and column whose
 * value releases that model for synchronization. Create returns the descriptor. ModelName, Mandant
 * and ShopId are identity parts, and Table, Column and RelationMapping are editable.
 */
namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors.Tables;

using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;

/// <summary>
/// Objektfreigaben und -zuordnungen.
/// </summary>
public static class ShopObjectApprovalMappingsDescriptor
{
    /// <summary>
    /// Example from the help text: Table KHKArtikel with Column USER_ShopifyAnlage. Both columns
    /// are nullable, so a row can exist without naming a release column.
    /// </summary>
    public static ConfigTableDescriptor Create() => new()
    {
        Key = "approvals",
        TableName = "[dbo].[SC_Config_ShopObjectApprovalMappings]",
        Caption = "Freigabe-Zuordnungen",
        NavigationGroup = "Struktur",
        SortColumns = ["ModelName", "Mandant", "ShopId"],
        HelpText = "Legt fest, welche ERP-Spalte die Freigabe eines Modells zur Synchronisation steuert (Tabelle und Spalte, z. B. KHKArtikel.USER_ShopifyAnlage).",
        Columns =
        [
            new ConfigColumnDescriptor {
                // ModelName uses the ModelName lookup, the same one the object-relations table
                // uses for Object and RelatedTo. ShopId here has no lookup. RelationMapping is
                // required text of up to 100 characters, and its hint gives Default as the usual
                // value.
                ColumnName = "ModelName", Caption = "Modell",
                Kind = ConfigColumnKind.Text, IsIdentityPart = true,
                MaxLength = 50, LookupKey = "ModelName" },
            new ConfigColumnDescriptor {
                ColumnName = "Mandant", Caption = "Mandant",
                Kind = ConfigColumnKind.Integer, IsIdentityPart = true,
                LookupKey = "Mandant" },
            new ConfigColumnDescriptor {
                ColumnName = "ShopId", Caption = "Shop",
                Kind = ConfigColumnKind.Integer, IsIdentityPart = true },
            new ConfigColumnDescriptor {
                ColumnName = "Table", Caption = "ERP-Tabelle",
                Kind = ConfigColumnKind.Text, IsEditable = true,
                IsNullable = true, MaxLength = 255 },
            new ConfigColumnDescriptor {
                ColumnName = "Column", Caption = "ERP-Spalte",
                Kind = ConfigColumnKind.Text, IsEditable = true,
                IsNullable = true, MaxLength = 255 },
            new ConfigColumnDescriptor {
                ColumnName = "RelationMapping", Caption = "Mapping",
                Kind = ConfigColumnKind.Text, IsEditable = true,
                MaxLength = 100, Hint = "Standard: Default" }
        ]
    };
}
