/*
 * Builds the descriptor for the editable table that copies a value from a Shopify order into a
 * USER_ field of the Sage document, line, surcharge or account record. Create returns a new
 * descriptor on each call. That descriptor holds the table key, SQL table name, navigation group,
 * sort order and seven columns. Six columns are flagged as identity parts. Only OnError carries
 * IsEditable, so the source-to-target pairing is fixed by the identity columns and the error
 * handling is the editable setting.
 */
namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors.Tables;

using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;

/// <summary>
/// Die Zuordnung von Shopify-Daten in USER_-Felder des ERP (Beleg, Position, Zuschlag, Kontokorrent).
/// </summary>
public static class OrderAdditionalFieldMappingDescriptor
{
    /// <summary>
    /// Capabilities is set to All here, whereas the structure tables further on allow Update only.
    /// Sorting groups rows by Mandant, then shop, then target, then source field, so all mappings
    /// for one ERP object sit together.
    /// </summary>
    public static ConfigTableDescriptor Create() => new()
    {
        Key = "additional-fields",
        TableName = "[dbo].[SC_Config_OrderAdditionalFieldMapping]",
        Caption = "Zusatzfeld-Zuordnung",
        NavigationGroup = "Bestellungen (Shop → ERP)",
        Capabilities = ConfigTableCapabilities.All,
        SortColumns = ["Mandant", "ShopId", "TargetModel", "SourceField"],
        HelpText =
            "Überträgt einen Wert aus der Shopify-Bestellung in ein USER_-Feld des Belegs, der Position, des Zuschlags oder des Kontokorrents. Ziel und Herkunft sind getrennt: derselbe Metafeldschlüssel kann an der Bestellung UND am Kunden vorkommen und dort Verschiedenes bedeuten. Wichtig: Positionen und Adressen führen in Shopify KEINE eigenen Metafelder - eine Belegposition wird daher entweder aus einer Positions-Eigenschaft (customAttribute) oder aus einem Metafeld der Bestellung bzw. des Kunden gefüllt; im letzten Fall bekommen alle Positionen des Belegs denselben Wert.",
        Columns =
        [
            new ConfigColumnDescriptor {
                // SourceKind and SourceField are both identity parts, so the same metafield key
                // can have one row from the order and another from the customer, as the help text
                // requires. SourceField allows 320 characters to hold namespace.key strings.
                // UserField sets DependsOnColumn to TargetModel, so its lookup list follows the
                // chosen target and is empty until one is picked.
                ColumnName = "Mandant", Caption = "Mandant",
                Kind = ConfigColumnKind.Integer, IsIdentityPart = true,
                LookupKey = "Mandant" },
            new ConfigColumnDescriptor {
                ColumnName = "ShopId", Caption = "Shop",
                Kind = ConfigColumnKind.Integer, IsIdentityPart = true,
                LookupKey = "Shop" },
            new ConfigColumnDescriptor {
                ColumnName = "TargetModel", Caption = "Ziel",
                Kind = ConfigColumnKind.Text, IsIdentityPart = true,
                MaxLength = 50, LookupKey = "AdditionalFieldTarget",
                Hint = "Welches ERP-Objekt den Wert bekommt. Bestimmt zugleich, welche USER_-Felder zur Auswahl stehen." },
            new ConfigColumnDescriptor {
                ColumnName = "SourceKind", Caption = "Herkunft",
                Kind = ConfigColumnKind.Text, IsIdentityPart = true,
                MaxLength = 30, LookupKey = "AdditionalFieldSource",
                Hint = "Woher der Wert stammt." },
            new ConfigColumnDescriptor {
                ColumnName = "SourceField", Caption = "Quellfeld",
                Kind = ConfigColumnKind.Text, IsIdentityPart = true,
                MaxLength = 320,
                Hint = "Bei einem Metafeld der Schlüssel in der Form namespace.key, z. B. custom.rechnung_pdf. Bei einer Positions-Eigenschaft deren Name, bei einem Feld der Bestellung der Eigenschaftsname aus dem Bestellmodell." },
            new ConfigColumnDescriptor {
                ColumnName = "UserField", Caption = "USER_-Feld",
                Kind = ConfigColumnKind.Text, IsIdentityPart = true,
                MaxLength = 250, LookupKey = "AdditionalFieldUserField",
                DependsOnColumn = "TargetModel",
                Hint = "Die Liste zeigt die benutzerdefinierten Felder des gewählten Ziels, benannt wie im Sage-Dialog. Ist sie leer, ist noch kein Ziel gewählt - oder das Objekt hat keine benutzerdefinierten Felder; bei Zuschlägen und Versandkosten ist das häufig so." },
            new ConfigColumnDescriptor {
                ColumnName = "OnError", Caption = "Wenn es nicht passt",
                Kind = ConfigColumnKind.Text, IsEditable = true,
                MaxLength = 10, LookupKey = "AdditionalFieldOnError",
                Hint = "Gilt für ein USER-Feld, das die Datenbank nicht hat, und für einen Wert, der sich nicht in den Spaltentyp umwandeln lässt. NICHT für zu lange Texte und NICHT für ein schreibgeschütztes Feld - beides wird gemeldet, der Beleg entsteht trotzdem." }
        ]
    };
}
