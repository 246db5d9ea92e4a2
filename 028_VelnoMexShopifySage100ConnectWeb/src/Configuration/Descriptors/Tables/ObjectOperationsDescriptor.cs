/*
 * Describes the processing operations table, whose rows are predefined and can only be updated.
 * One factory returns the descriptor. Rows are keyed by Description plus ModelName and sorted by
 * model first, and a row-version column is flagged as the concurrency token.
 */
namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors.Tables;

using global::VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;

/// <summary>
/// Beschreibt die Tabelle SC_Config_ObjectOperations — ihre Zeilen werden vom Connector vorgegeben.
/// Anlegen und Löschen sind nicht freigegeben; bearbeitbar sind nur Priorität, Wartezeit,
/// Wiederholzeit sowie die Schalter »obsolet« und »ausgelöst«.
/// </summary>
public static class ObjectOperationsDescriptor
{
    /// <summary>
    /// Update is the only capability. The editable columns are Priority, MaximumWaitTime,
    /// RetryTime, IsObsolete and IsTriggered. The three integer columns are nullable, while both
    /// booleans are not. Their captions give the wait and retry values in seconds. Rowversion is
    /// neither a key part nor editable and is marked IsConcurrencyToken.
    /// </summary>
    public static ConfigTableDescriptor Create() => new()
    {
        Key = "operations",
        TableName = "[dbo].[SC_Config_ObjectOperations]",

        Caption = "Verarbeitungs-Operationen",
        NavigationGroup = "Struktur",

        Capabilities = ConfigTableCapabilities.Update,

        SortColumns = ["ModelName", "Description"],

        HelpText = "Diese Zeilen werden vom Connector vorgegeben. Bearbeitbar sind nur Priorität, Wartezeit, Wiederholzeit sowie die Schalter »obsolet« und »ausgelöst«.",

        Columns =
        [
            new() { ColumnName = "Description", Caption = "Operation", Kind = ConfigColumnKind.Text, IsIdentityPart = true },
            new() { ColumnName = "ModelName", Caption = "Modell", Kind = ConfigColumnKind.Text, IsIdentityPart = true },
            new() { ColumnName = "Priority", Caption = "Priorität", Kind = ConfigColumnKind.Integer, IsEditable = true, IsNullable = true },
            new() { ColumnName = "MaximumWaitTime", Caption = "Max. Wartezeit (s)", Kind = ConfigColumnKind.Integer, IsEditable = true, IsNullable = true },
            new() { ColumnName = "RetryTime", Caption = "Wiederholzeit (s)", Kind = ConfigColumnKind.Integer, IsEditable = true, IsNullable = true },
            new() { ColumnName = "IsObsolete", Caption = "Obsolet", Kind = ConfigColumnKind.Boolean, IsEditable = true },
            new() { ColumnName = "IsTriggered", Caption = "Ausgelöst", Kind = ConfigColumnKind.Boolean, IsEditable = true },
            new() { ColumnName = "Rowversion", Caption = "Version", Kind = ConfigColumnKind.Text, IsConcurrencyToken = true },
        ],
    };
}
