/*
 * Describes the per-Mandant table that selects which Sage price list, compare-at (UVP) price list
 * and discount list feed the shop price. Create sets CustomerAccessible to false and lists four
 * columns. Mandant is the only identity part, and the three list IDs are editable.
 */
namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors.Tables;

using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;

/// <summary>
/// Wie sich der Shop-Preis aus Einzelpreis, Rabattliste und UVP zusammensetzt.
/// </summary>
public static class PriceCalculationMappingDescriptor
{
    /// <summary>
    /// Worked example of the rule in the help text: a unit price of 100 with a 10 % discount gives
    /// a selling price of 90. With a UVP of 120, the struck-through price is max(120, 100) = 120,
    /// and it is shown because 120 &gt; 90. With no discount and no UVP, the struck-through price
    /// would be 100, which is not above 100, so none is shown.
    /// </summary>
    public static ConfigTableDescriptor Create() => new()
    {
        Key = "price-calculation",
        TableName = "[dbo].[SC_Config_PriceCalculationMapping]",
        Caption = "Preisbildung",
        NavigationGroup = "Artikel",
        CustomerAccessible = false,
        SortColumns = ["Mandant"],
        HelpText =
            "Hier legen Sie fest, wie sich der Preis im Shop bildet. Der Verkaufspreis ist der " +
            "Einzelpreis aus der Preisliste, vermindert um den Rabattsatz aus der Rabattliste. Der " +
            "durchgestrichene Preis daneben ist der höhere Wert aus UVP und Einzelpreis – und er wird " +
            "nur angezeigt, wenn er tatsächlich über dem Verkaufspreis liegt, damit im Shop keine " +
            "Reduzierung erscheint, die keine ist. Lassen Sie UVP- oder Rabattliste leer, entfällt der " +
            "jeweilige Teil.",
        Columns =
        [
            new ConfigColumnDescriptor {
                // PriceListeID is not nullable, so every row names a base price list.
                // CompareAtPriceListeID and DiscountListeID may be left empty to drop the UVP or
                // the discount part. Both price-list columns use the same PriceList lookup.
                ColumnName = "Mandant", Caption = "Mandant",
                Kind = ConfigColumnKind.Integer, IsIdentityPart = true,
                LookupKey = "Mandant",
                Hint = "Der Sage-Mandant, für den diese Preisbildung gilt." },
            new ConfigColumnDescriptor {
                ColumnName = "PriceListeID", Caption = "Preisliste",
                Kind = ConfigColumnKind.Integer, IsEditable = true,
                LookupKey = "PriceList",
                Hint = "Die Preisliste, aus der der Einzelpreis kommt. Das ist die Grundlage des Verkaufspreises." },
            new ConfigColumnDescriptor {
                ColumnName = "CompareAtPriceListeID", Caption = "UVP-Preisliste",
                Kind = ConfigColumnKind.Integer, IsEditable = true, IsNullable = true,
                LookupKey = "PriceList",
                Hint = "Die Preisliste mit dem unverbindlichen Verkaufspreis. Sie wird nur für den " +
                       "durchgestrichenen Preis verwendet, nie für den Verkaufspreis. Leer lassen, wenn es " +
                       "keinen UVP gibt." },
            new ConfigColumnDescriptor {
                ColumnName = "DiscountListeID", Caption = "Rabattliste",
                Kind = ConfigColumnKind.Integer, IsEditable = true, IsNullable = true,
                LookupKey = "DiscountList",
                Hint = "Die Rabattliste, deren Rabattsatz vom Einzelpreis abgezogen wird. Leer lassen, " +
                       "wenn im Shop zum Einzelpreis verkauft werden soll." }
        ]
    };
}
