/*
 * Defines the table that maps free-text country-of-origin values from the ERP article field to
 * two-letter ISO codes for Shopify. CustomerAccessible is not set, so the table stays non-public
 * by default. Capabilities is All, and rows are sorted by CountryCode, then SourceValue.
 */
using System.Collections.Generic;

namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors.Tables;

public static class CountryOfOriginMappingDescriptor
{
    /// <summary>
    /// Neither column has a LookupKey. Both codes and values are typed in freely, which the
    /// registry allows because no caption contains "(ERP)". "Wert im ERP-Feld" does not match that
    /// exact substring.
    /// </summary>
    public static ConfigTableDescriptor Create() =>
        new()
        {
            Key = "country-of-origin",
            TableName = "[dbo].[SC_Config_CountryOfOriginMapping]",
            Caption = "Ursprungsland (ISO-Zuordnung)",
            NavigationGroup = "Artikel",
            HelpText = "Übersetzt den Inhalt des Artikelfelds Ursprungsland (KHKArtikel.Ursprungsland) in den "
                + "ISO-Ländercode, den Shopify verlangt (zwei Buchstaben, z. B. CN, DE, VN). Das ERP-Feld ist "
                + "ein Freitextfeld – hier stehen deshalb sowohl Codes als auch Klartext-Schreibweisen "
                + "(\"China\", \"Viet Nam\"). Die Standard-Zuordnungen für alle Länder sind bereits enthalten; "
                + "ergänzen müssen Sie nur Ihre eigenen Schreibweisen. Groß-/Kleinschreibung und Leerzeichen "
                + "am Rand spielen keine Rolle. Fehlt zu einem Wert die Zeile, wird das Ursprungsland dieses "
                + "Artikels nicht an Shopify übertragen – der Artikel selbst schon. Nicht zuordenbare Inhalte "
                + "wie Zolltarifnummern oder \"0\" bleiben daher einfach ohne Zeile.",
            SortColumns = new[] { "CountryCode", "SourceValue" },
            Columns = new List<ConfigColumnDescriptor>
            {
                new()
                {
                    // SourceValue is the key and is limited to 50 characters. CountryCode is the
                    // only editable column and is capped at 2 characters, matching an ISO code
                    // such as DE.
                    ColumnName = "SourceValue",
                    Caption = "Wert im ERP-Feld",
                    Kind = Data.Context.Sdk.Model.Config.ConfigColumnKind.Text,
                    IsIdentityPart = true,
                    MaxLength = 50,
                },
                new()
                {
                    ColumnName = "CountryCode",
                    Caption = "ISO-Ländercode",
                    Kind = Data.Context.Sdk.Model.Config.ConfigColumnKind.Text,
                    IsEditable = true,
                    MaxLength = 2,
                },
            },
        };
}
