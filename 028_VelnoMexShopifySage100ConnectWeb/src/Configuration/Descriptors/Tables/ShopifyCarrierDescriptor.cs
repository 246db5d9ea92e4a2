/*
 * Describes the reference list of Shopify carrier names that feeds the selection field in the
 * ERP-to-Shopify carrier mapping. Create returns a descriptor with full Capabilities, PrimaryKey
 * identity and CustomerAccessible set to false. Name is the identity part, and Region is an
 * editable, nullable field used only for display and sorting.
 */
namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors.Tables;

using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;

/// <summary>
/// Shopify-Frachtführer: eine reine Referenzliste, keine Lauftabelle.
/// </summary>
public static class ShopifyCarrierDescriptor
{
    /// <summary>
    /// Name must match Shopify's spelling exactly, including case, because Shopify builds the
    /// tracking URL from it. A differently cased variant of a listed name would make Shopify guess
    /// from the tracking number instead. Rerunning the install script only adds missing names, so
    /// rows added by hand survive it.
    /// </summary>
    public static ConfigTableDescriptor Create() => new()
    {
        Key = "shopify-carriers",
        TableName = "[dbo].[SC_Config_ShopifyCarrier]",
        Caption = "Shopify-Frachtführer",
        NavigationGroup = "Struktur",
        CustomerAccessible = false,
        IdentityMode = ConfigRowIdentityMode.PrimaryKey,
        Capabilities = ConfigTableCapabilities.All,
        SortColumns = ["Region", "Name"],
        HelpText =
            "Die Liste der Frachtführer, die Shopify kennt – Grundlage des Auswahlfelds in der " +
            "Frachtführer-Zuordnung (ERP → Shopify). Übernommen aus der Shopify-Dokumentation " +
            "(https://shopify.dev/docs/api/admin-graphql/latest/objects/FulfillmentTrackingInfo#supported-tracking-companies), " +
            "abgerufen am 21.09.2026: 176 Namen, global gültige und länderspezifische zusammen. " +
            "DIE SCHREIBWEISE MUSS EXAKT DER SHOPIFY-LISTE FOLGEN, Groß-/Kleinschreibung eingeschlossen – " +
            "Shopify baut aus dem Namen die Tracking-URL und rät andernfalls anhand der Sendungsnummer, " +
            "was zu einem ungültigen Link führen kann. Shopify führt die Liste nicht im API-Schema, sie " +
            "lässt sich also nicht abfragen und altert mit der Zeit: nimmt Shopify einen Frachtführer auf, " +
            "tragen Sie ihn hier nach, statt auf ein Update zu warten. Ein erneuter Lauf des " +
            "Installationsskripts ergänzt nur Fehlendes und löscht selbst angelegte Zeilen nicht.",
        Columns =
        [
            new ConfigColumnDescriptor {
                // Name is capped at 50 characters and carries no IsEditable, so a misspelled
                // carrier is not changed in place. Region shows (ohne) for its empty choice and
                // plays no part in matching against Shopify.
                ColumnName = "Name", Caption = "Name",
                Kind = ConfigColumnKind.Text,
                IsIdentityPart = true, MaxLength = 50,
                Hint = "Zeichengenau so, wie Shopify den Frachtführer in seiner Liste schreibt." },
            new ConfigColumnDescriptor {
                ColumnName = "Region", Caption = "Region",
                Kind = ConfigColumnKind.Text, IsEditable = true, IsNullable = true,
                MaxLength = 50, NullOptionCaption = "(ohne)",
                Hint = "Nur Sortierung und Anzeige – für den Abgleich mit Shopify spielt die Region keine Rolle. „Global\" für die überall gültigen Frachtführer, sonst das Land („Deutschland\", „Frankreich\", …)." }
        ]
    };
}
