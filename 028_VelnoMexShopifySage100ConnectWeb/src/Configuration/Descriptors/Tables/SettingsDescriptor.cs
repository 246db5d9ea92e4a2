/*
 * Builds the descriptor for the general settings table: one Name column as identity part, plus a
 * CustomRoute of /settings.
 */
namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors.Tables;

using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;

/// <summary>
/// Settings: der zulässige Wertevorrat je Einstellung kommt aus einer hinterlegten Datenbankabfrage.
/// </summary>
public static class SettingsDescriptor
{
    /// <summary>
    /// This is the only table here with a CustomRoute. It sets neither SortColumns nor
    /// Capabilities, so both stay at the descriptor defaults.
    /// </summary>
    public static ConfigTableDescriptor Create() => new()
    {
        Key = "settings",
        TableName = "[dbo].[SC_Config_Settings]",
        Caption = "Einstellungen",
        NavigationGroup = "System",
        CustomRoute = "/settings",
        HelpText = "Allgemeine Einstellungen. Die zulässigen Werte stammen je Einstellung aus einer hinterlegten Datenbankabfrage (Spalte Source).",
        Columns =
        [
            new ConfigColumnDescriptor {
                ColumnName = "Name", Caption = "Name",
                Kind = ConfigColumnKind.Text, IsIdentityPart = true }
        ]
    };
}
