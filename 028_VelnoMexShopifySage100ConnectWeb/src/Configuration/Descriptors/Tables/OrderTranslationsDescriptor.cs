/*
 * Describes the table of per-language texts that the order import writes onto the Sage document,
 * with one row per shop, text key and locale. Create builds the descriptor with four columns:
 * ShopId, TextKey and Locale are identity parts, and only Text is editable.
 */
namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors.Tables;

using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;

/// <summary>
/// Die Belegtexte des Bestellimports: Positionshinweis, Gutschein- und Rabatt- Hinweis. Wortlaut je Sprache, gewaehlt nach der Locale der Bestellung.
/// </summary>
public static class OrderTranslationsDescriptor
{
    /// <summary>
    /// Neither Capabilities nor IdentityMode is set here, so both keep the descriptor type's
    /// defaults. Locale lookup example, following the help text: an order in de-AT with no de-AT
    /// row falls back to a de row, and then to a * row.
    /// </summary>
    public static ConfigTableDescriptor Create() => new()
    {
        Key = "order-translations",
        TableName = "[dbo].[SC_Config_OrderTranslations]",
        Caption = "Belegtexte",
        NavigationGroup = "Bestellungen (Shop → ERP)",
        HelpText =
            "Wortlaut der Texte, die der Bestellimport auf den Sage-Beleg schreibt. Es gibt genau drei Textschlüssel: POSITION_DISCOUNT_NOTE ist der Hinweis im Langtext einer rabattierten Position und kennt die Platzhalter {Discount} für den Rabattsatz und {Price} für den regulären Einzelpreis; Gutscheine und Rabatt-Summe sind Rabatttexte am Belegkopf und dürfen höchstens 40 Zeichen lang sein, längere kürzt die Beleganlage. Die Sprache wird über die Locale gewählt: gesucht wird zuerst die vollständige Shopify-Locale der Bestellung (z. B. de-DE), dann das reine Sprachkürzel (de), dann eine Zeile mit * als Auffang für alle übrigen Sprachen. Fehlt ein Text, entfällt der Positionshinweis ganz; bei den beiden Rabatttexten schreibt die Beleganlage dann den Schlüssel selbst. Der Positionshinweis erscheint nur, wenn zusätzlich das Setting \"Positionsrabatte aktivieren\" aktiv ist.",
        SortColumns = ["ShopId", "TextKey", "Locale"],
        Columns =
        [
            new ConfigColumnDescriptor {
                // Locale is capped at 5 characters, which fits forms such as de-DE, de or *.
                // TextKey is free text with no lookup, so no column setting limits it to the three
                // keys the help text names. Text is nullable, and an empty value means the text is
                // left off the document.
                ColumnName = "ShopId", Caption = "Shop",
                Kind = ConfigColumnKind.Integer, IsIdentityPart = true,
                LookupKey = "Shop" },
            new ConfigColumnDescriptor {
                ColumnName = "TextKey", Caption = "Textschlüssel",
                Kind = ConfigColumnKind.Text, IsIdentityPart = true, MaxLength = 50,
                Hint = "POSITION_DISCOUNT_NOTE, Gutscheine oder Rabatt-Summe" },
            new ConfigColumnDescriptor {
                ColumnName = "Locale", Caption = "Locale",
                Kind = ConfigColumnKind.Text, IsIdentityPart = true, MaxLength = 5,
                Hint = "de-DE, de oder * für alle übrigen Sprachen" },
            new ConfigColumnDescriptor {
                ColumnName = "Text", Caption = "Text",
                Kind = ConfigColumnKind.Text, IsEditable = true,
                IsNullable = true, MaxLength = 500,
                Hint = "Leer lassen bedeutet: diesen Text nicht auf den Beleg schreiben" }
        ]
    };
}
