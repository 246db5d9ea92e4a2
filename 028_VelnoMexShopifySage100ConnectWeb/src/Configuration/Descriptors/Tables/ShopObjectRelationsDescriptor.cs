/*
 * Describes the table of parent-child links between models that change detection walks. Object,
 * RelatedTo and Mappings together form the identity, and only IsPrimary is editable. WarningText
 * marks edits here as risky for synchronization.
 */
namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors.Tables;

using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;

/// <summary>
/// Objektbeziehungen: Bäume für Änderungserkennung.
/// </summary>
public static class ShopObjectRelationsDescriptor
{
    /// <summary>
    /// Because Mappings is part of the identity, the same Object and RelatedTo pair can appear once
    /// for each mapping name, for example once as Default and once under another name.
    /// </summary>
    public static ConfigTableDescriptor Create() => new()
    {
        Key = "object-relations",
        TableName = "[dbo].[SC_Config_ShopObjectRelations]",
        Caption = "Objektbeziehungen",
        NavigationGroup = "Struktur",
        SortColumns = ["Object", "RelatedTo"],
        WarningText = "Diese Tabelle bildet den Eltern-Kind-Baum der Änderungserkennung ab. " +
                      "Falsche Werte können die Synchronisation stören. Nur mit Bedacht ändern.",
        HelpText = "Object und RelatedTo sind Modellnamen. Mappings ist üblicherweise Default.",
        Columns =
        [
            new ConfigColumnDescriptor {
                // Object and RelatedTo both draw from the ModelName lookup, so both ends of a link
                // name a model. All three text keys are capped at 100 characters.
                ColumnName = "Object", Caption = "Objekt",
                Kind = ConfigColumnKind.Text, IsIdentityPart = true,
                MaxLength = 100, LookupKey = "ModelName" },
            new ConfigColumnDescriptor {
                ColumnName = "RelatedTo", Caption = "Bezogen auf",
                Kind = ConfigColumnKind.Text, IsIdentityPart = true,
                MaxLength = 100, LookupKey = "ModelName" },
            new ConfigColumnDescriptor {
                ColumnName = "Mappings", Caption = "Mapping",
                Kind = ConfigColumnKind.Text, IsIdentityPart = true,
                MaxLength = 100, Hint = "Standard: Default" },
            new ConfigColumnDescriptor {
                ColumnName = "IsPrimary", Caption = "Primär",
                Kind = ConfigColumnKind.Boolean, IsEditable = true }
        ]
    };
}
