/*
 * Builds the descriptor that translates the free-text unit-price unit from the ERP article into a
 * Shopify measurement unit, plus a factor. It is listed in the Articles group. It sorts by
 * MeasuredUnit first, so rows without a Shopify unit group together. The help text says the
 * connector adds unknown spellings as open rows, and that a missing or empty row means the unit
 * price is not sent. The factor multiplies both quantities. For example, with unit ML and factor
 * 1000, a content of 0.75 litres becomes 750.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;

namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors.Tables;

/// <summary>
/// Descriptor for the SC_Config_UnitPriceMeasurementMapping table.
/// </summary>
public static class UnitPriceMeasurementMappingDescriptor
{
    /// <summary>
    /// Creates the descriptor for SC_Config_UnitPriceMeasurementMapping.
    /// </summary>
    public static ConfigTableDescriptor Create() =>
        new()
        {
            Key = "unit-price-measurement",
            TableName = "[dbo].[SC_Config_UnitPriceMeasurementMapping]",
            Caption = "Grundpreiseinheit (Shopify-Zuordnung)",
            NavigationGroup = NavigationGroups.Articles,
            HelpText = "Übersetzt den Inhalt des Artikelfelds Grundpreiseinheit (KHKArtikel.Grundpreiseinheit) " +
                       "in die Einheit, die Shopify für die Grundpreisangabe verlangt. Zulässig sind nur: " +
                       "ML, CL, L, M3, FLOZ, PT, QT, GAL, MG, G, KG, OZ, LB, MM, CM, M, IN, FT, YD, M2, FT2, ITEM. " +
                       "Das ERP-Feld ist ein Freitextfeld und wird je Haus anders geschrieben (\"l\", \"L\", " +
                       "\"Liter\", \"Stk\", \"Stück\") – die gängigen Schreibweisen sind bereits enthalten, " +
                       "ergänzen müssen Sie nur Ihre eigenen. Groß-/Kleinschreibung und Leerzeichen am Rand " +
                       "spielen keine Rolle. Der Faktor multipliziert beide Mengen (Inhalt und Bezugsmenge) " +
                       "und bleibt normalerweise auf 1; er ist für den Fall gedacht, dass der Inhalt in einer " +
                       "Einheit gepflegt und der Grundpreis in einer anderen angezeigt werden soll (Inhalt in " +
                       "Litern, Anzeige je 100 ml → Einheit ML, Faktor 1000). " +
                       "Fehlt zu einem Wert die Zeile, wird der Grundpreis dieses Artikels nicht an Shopify " +
                       "übertragen – der Artikel selbst schon – und der Wert einmal je Lauf im Protokoll genannt. " +
                       "ZEILEN OHNE SHOPIFY-EINHEIT sind Ihre Arbeitsliste: der Connector durchsucht die " +
                       "Artikelstammdaten regelmäßig nach gepflegten Grundpreiseinheiten und legt jede noch " +
                       "unbekannte Schreibweise hier an. Entspricht sie einer Shopify-Einheit (\"l\", \"ml\", " +
                       "\"kg\"), trägt er sie gleich mit ein; alles andere lässt er bewusst leer, weil die " +
                       "Bedeutung eine fachliche Entscheidung ist (\"100M\", \"Paar\", \"Kps.\"). Eine leere " +
                       "Zeile wirkt wie keine Zeile – tragen Sie die Einheit ein, oder lassen Sie sie leer, " +
                       "wenn diese Artikel keinen Grundpreis zeigen sollen.",
            SortColumns = ["MeasuredUnit", "SourceValue"],
            Columns =
            [
                new()
                {
                    // SourceValue, at most 50 characters, is the only identity part, so each ERP
                    // spelling has one row. MeasuredUnit is editable and capped at 10 characters,
                    // which fits the longest allowed code, ITEM. Its hint warns that a unit
                    // outside Shopify's list makes the whole variant fail, not just the unit
                    // price. It also says that deleting a row only lasts until the next scan
                    // re-creates it. Factor is an editable decimal that is normally 1.
                    ColumnName = "SourceValue",
                    Caption = "Wert im ERP-Feld",
                    Kind = ConfigColumnKind.Text,
                    IsIdentityPart = true,
                    MaxLength = 50
                },
                new()
                {
                    ColumnName = "MeasuredUnit",
                    Caption = "Shopify-Einheit",
                    Kind = ConfigColumnKind.Text,
                    IsEditable = true,
                    MaxLength = 10,
                    LookupKey = "MeasuredUnit",
                    Hint = "Ein Wert außerhalb dieser Liste lässt nicht nur den Grundpreis, sondern die ganze " +
                           "Variante scheitern – Preis und Artikelnummer inbegriffen. Soll dieser Grundpreis-Wert " +
                           "gar nicht übertragen werden, löschen Sie die Zeile; der Connector legt sie beim " +
                           "nächsten Suchlauf wieder als offene Zeile an."
                },
                new()
                {
                    ColumnName = "Factor",
                    Caption = "Faktor",
                    Kind = ConfigColumnKind.Decimal,
                    IsEditable = true
                }
            ]
        };
}
