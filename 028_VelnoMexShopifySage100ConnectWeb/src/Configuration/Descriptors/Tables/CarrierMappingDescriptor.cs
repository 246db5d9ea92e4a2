/*
 * Defines the editor table that maps the free-text carrier codes from the shipping log to Shopify
 * carrier names, keyed by Mandant and code. The table is open to customers. It allows only
 * updating and deleting rows, which matches the notice that rows appear by themselves from the
 * log.
 */
using System.Collections.Generic;

namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors.Tables;

public static class CarrierMappingDescriptor
{
    /// <summary>
    /// Returns a new descriptor on every call. The registry calls it once. Because Capabilities is
    /// Update | Delete, the editor offers no way to add a row here.
    /// </summary>
    public static ConfigTableDescriptor Create() =>
        new()
        {
            Key = "carriers",
            TableName = "[dbo].[SC_Config_CarrierMapping]",
            Caption = "Frachtführer-Zuordnung",
            NavigationGroup = "Rückmeldungen (ERP → Shopify)",
            CustomerAccessible = true,
            IdentityMode = Data.Context.Sdk.Model.Config.ConfigRowIdentityMode.PrimaryKey,
            Capabilities = ConfigTableCapabilities.Update | ConfigTableCapabilities.Delete,
            SortColumns = new[] { "Mandant", "Frachtfuehrer" },
            AutoCreatedNotice = "Die Kürzel stammen aus dem Versandprotokoll (LBVLogVersanddaten) und "
                + "erscheinen hier von selbst – bei der Installation einmal alle vorhandenen, später jedes "
                + "weitere, sobald es im Versand erstmals auftaucht. Zu ergänzen ist nur der Shopify-Carrier. "
                + "Dabei sind auch Kürzel aus anderen Versandkanälen, die im Shop nie vorkommen; die dürfen "
                + "leer bleiben.",
            HelpText = "Quelle der Kürzel ist LBVLogVersanddaten.Frachtfuehrer – ein Freitextfeld, in dem in "
                + "der Praxis der Code der Sage-Versandart steht (KHKGruppen, Typ 40008: DPI = DHL Inland, "
                + "DPA = DHL Ausland, DPD, GLS, aber auch \"Schweiz\"). Verlassen kann man sich darauf nicht: "
                + "das Protokoll enthält auch Kürzel, die in den Versandarten längst nicht mehr stehen. "
                + "Shopify kennt diese Kürzel ohnehin nicht – deshalb diese Übersetzung. SOLANGE DER CARRIER "
                + "LEER IST, wird die Versandmeldung nicht übertragen: die Sendung bleibt in der Warteschlange "
                + "und geht beim nächsten Lauf nach dem Pflegen von selbst raus – es geht nichts verloren, "
                + "und ein unbekanntes Kürzel erreicht Shopify nie. Nicht zu verwechseln mit der "
                + "Versandarten-Zuordnung (Bestellungen Shop → ERP): die übersetzt in die Gegenrichtung, und "
                + "ihre Spalte »Versandart (ERP)« enthält dieselben Kürzel wie das Feld »Frachtführer« hier.",
            Columns = new List<ConfigColumnDescriptor>
            {
                new()
                {
                    // Mandant and Frachtfuehrer together form the primary key, which satisfies the
                    // registry's identity check. Only Carrier is editable. It is nullable, its
                    // choices come from the table with key "shopify-carriers", and the null option
                    // is labeled "(nicht zugeordnet)". Per the help text, while Carrier is empty
                    // the shipment report is held back rather than sent. No caption contains
                    // "(ERP)", so the lookup rule does not apply.
                    ColumnName = "Mandant",
                    Caption = "Mandant",
                    Kind = Data.Context.Sdk.Model.Config.ConfigColumnKind.Integer,
                    IsIdentityPart = true,
                    LookupKey = "Mandant",
                },
                new()
                {
                    ColumnName = "Frachtfuehrer",
                    Caption = "Frachtführer (Versandprotokoll)",
                    Kind = Data.Context.Sdk.Model.Config.ConfigColumnKind.Text,
                    IsIdentityPart = true,
                    MaxLength = 50,
                },
                new()
                {
                    ColumnName = "Carrier",
                    Caption = "Shopify-Carrier",
                    Kind = Data.Context.Sdk.Model.Config.ConfigColumnKind.Text,
                    IsEditable = true,
                    IsNullable = true,
                    MaxLength = 50,
                    LookupKey = "ShopifyCarrier",
                    LookupSourceTableKey = "shopify-carriers",
                    NullOptionCaption = "(nicht zugeordnet)",
                    Hint = "Shopify baut den Tracking-Link für den Käufer aus diesem Namen. Passt der "
                        + "Name nicht, rät Shopify den Dienstleister am Format der Sendungsnummer – und kann "
                        + "dabei einen Link erzeugen, der ins Leere führt. Das ist schlechter als kein "
                        + "Link, deshalb nur Namen aus dieser Liste. Für DHL führt Shopify »DHL« (national) "
                        + "und »DHL Express« getrennt.",
                },
            },
        };
}
