/*
 * Builds the descriptor for the administration accounts table in the System group. It sets
 * CustomRoute to "/users", so the table is reached at that route and not through its "users" key.
 * Capabilities stays at the default, all write actions.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;

namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors.Tables;

/// <summary>
/// Describes the SC_Config_WebUsers table.
/// </summary>
public static class WebUsersDescriptor
{
    /// <summary>
    /// Creates the descriptor for SC_Config_WebUsers.
    /// </summary>
    /// <returns>The descriptor for the WebUsers table.</returns>
    public static ConfigTableDescriptor Create()
        => new()
        {
            Key = "users",
            TableName = "[dbo].[SC_Config_WebUsers]",
            Caption = "Benutzer",
            NavigationGroup = NavigationGroups.Administration,
            CustomRoute = "/users",
            HelpText = "Konten für die Administrationsoberfläche. Lokale Konten melden sich mit Passwort an, Windows-Konten über die Windows-Anmeldung.",
            Columns =
            [
                new ConfigColumnDescriptor
                {
                    // UserName is the only column described, and it is flagged as the identity
                    // part.
                    ColumnName = "UserName",
                    Caption = "Benutzername",
                    Kind = ConfigColumnKind.Text,
                    IsIdentityPart = true
                }
            ]
        };
}
