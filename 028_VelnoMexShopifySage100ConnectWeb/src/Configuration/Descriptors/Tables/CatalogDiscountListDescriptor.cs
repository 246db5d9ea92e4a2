/*
 * Defines the customer-editable link from a catalog to one Sage discount list, sorted by
 * CatalogId. Capabilities stays All, and IdentityMode keeps its default.
 */
using System.Collections.Generic;

namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors.Tables;

public static class CatalogDiscountListDescriptor
{
    /// <summary>
    /// Creates a new descriptor on each call. The help text states that a catalog without a row
    /// here gets its prices sent without discount.
    /// </summary>
    public static ConfigTableDescriptor Create() =>
        new()
        {
            Key = "catalog-discountlists",
            TableName = "[dbo].[SC_Config_CatalogDiscountList]",
            Caption = "Katalog-Rabattlisten",
            NavigationGroup = "Märkte & Kataloge",
            CustomerAccessible = true,
            SortColumns = new[] { "CatalogId" },
            HelpText = "Hier legen Sie fest, welcher Rabatt auf die Preise eines Katalogs angewendet "
                + "wird. Je Katalog ist genau eine Rabattliste möglich. Wichtig: Ohne Eintrag überträgt "
                + "der Connector die Preise dieses Katalogs OHNE Rabatt – der Rabatt gilt also nur dort, "
                + "wo Sie ihn hier eintragen.",
            Columns = new List<ConfigColumnDescriptor>
            {
                new()
                {
                    // CatalogId is the only identity column, so each catalog has at most one
                    // discount list row. Its choices come from the descriptor with key "catalogs".
                    // ListeID is editable and, unlike the catalog's optional fields, is not
                    // nullable.
                    ColumnName = "CatalogId",
                    Caption = "Katalog",
                    Kind = Data.Context.Sdk.Model.Config.ConfigColumnKind.Integer,
                    IsIdentityPart = true,
                    LookupKey = "Catalog",
                    LookupSourceTableKey = "catalogs",
                    Hint = "Der Katalog, für den der Rabatt gelten soll. Kataloge pflegen Sie unter "
                        + "\"Kataloge\".",
                },
                new()
                {
                    ColumnName = "ListeID",
                    Caption = "Rabattliste",
                    Kind = Data.Context.Sdk.Model.Config.ConfigColumnKind.Integer,
                    IsEditable = true,
                    LookupKey = "DiscountList",
                    Hint = "Die Rabattliste aus Sage, deren Rabattsatz von den Katalogpreisen abgezogen "
                        + "wird.",
                },
            },
        };
}
