/*
 * Describes the dispatch type mapping table through one factory method. It translates a shop
 * shipping label, per Mandant, into an ERP dispatch type and delivery term. Its capability flags
 * allow only Update and Delete, in line with the remark that rows come from the order import.
 * Mandant plus DispatchLabel form the key and also the sort order.
 */
namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors.Tables;

using global::VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;

/// <summary>
/// Beschreibt die Tabelle SC_Config_DispatchTypeMapping — Versand und Lieferbedingung je
/// Shopify-Versandart.
/// </summary>
/// <remarks>
/// Die Zeile entsteht im Betrieb von selbst: Der Bestellimport legt zu jeder unbekannten
/// Versandart eine Zeile an. Deshalb ist hier **kein** Anlegen freigegeben, nur Bearbeiten und Löschen.
/// </remarks>
public static class DispatchTypeMappingDescriptor
{
    /// <summary>
    /// Each call builds a fresh descriptor. This is the only descriptor in this document that sets
    /// IdentityMode, here to PrimaryKey, and CustomerAccessible is true. DispatchLabel is a key
    /// column but is still marked nullable. Versand and Lieferbedingung are the only editable
    /// columns. Both are nullable, both use a lookup, and both show NullOptionCaption for an empty
    /// value, which AutoCreatedNotice names as the state of a freshly created row.
    /// </summary>
    public static ConfigTableDescriptor Create() => new()
    {
        Key = "dispatch-types",
        TableName = "[dbo].[SC_Config_DispatchTypeMapping]",

        Caption = "Versandarten-Zuordnung",
        NavigationGroup = "Bestellungen (Shop → ERP)",
        CustomerAccessible = true,

        IdentityMode = ConfigRowIdentityMode.PrimaryKey,
        Capabilities = ConfigTableCapabilities.Update | ConfigTableCapabilities.Delete,

        SortColumns = ["Mandant", "DispatchLabel"],

        AutoCreatedNotice = "Neue Zeilen entstehen beim Bestellimport automatisch, sobald eine unbekannte Shopify-Versandart auftritt. Versand und Lieferbedingung sind dann noch leer und hier zuzuordnen.",
        HelpText = "Versand: KHKGruppen (Typ 40008, mandantenabhängig). Lieferbedingung: KHKGruppen (Typ 40011, mandantenabhängig). DispatchLabel ist die Bezeichnung der Versandart aus Shopify. Nicht zu verwechseln mit der Frachtführer-Zuordnung (Rückmeldungen ERP → Shopify): die übersetzt in die Gegenrichtung, und ihre Spalte »Frachtführer« enthält dieselben Kürzel wie das Feld »Versandart (ERP)« hier.",

        Columns =
        [
            new() { ColumnName = "Mandant", Caption = "Mandant", Kind = ConfigColumnKind.Integer, IsIdentityPart = true, LookupKey = "Mandant" },
            new() { ColumnName = "DispatchLabel", Caption = "Shopify-Versandart", Kind = ConfigColumnKind.Text, IsIdentityPart = true, IsNullable = true, MaxLength = 50 },
            new() { ColumnName = "Versand", Caption = "Versandart (ERP)", Kind = ConfigColumnKind.Text, IsEditable = true, IsNullable = true, MaxLength = 50, LookupKey = "DispatchType", NullOptionCaption = "(nicht zugeordnet)" },
            new() { ColumnName = "Lieferbedingung", Caption = "Lieferbedingung (ERP)", Kind = ConfigColumnKind.Text, IsEditable = true, IsNullable = true, MaxLength = 50, LookupKey = "DeliveryTerm", NullOptionCaption = "(nicht zugeordnet)" },
        ],
    };
}
