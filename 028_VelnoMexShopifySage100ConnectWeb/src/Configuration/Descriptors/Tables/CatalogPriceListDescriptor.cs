/*
 * Defines the customer-editable link from a catalog to one Sage price list, sorted by CatalogId.
 * It has the same shape as the discount list table: Capabilities stays All, and IdentityMode keeps
 * its default.
 */
using System.Collections.Generic;

namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors.Tables;

public static class CatalogPriceListDescriptor
{
    /// <summary>
    /// Creates a new descriptor on each call. Per the help text, if the price list currency differs
    /// from the catalog currency, no prices are sent for that catalog.
    /// </summary>
    public static ConfigTableDescriptor Create() =>
        new()
        {
            Key = "catalog-pricelists",
            TableName = "[dbo].[SC_Config_CatalogPriceList]",
            Caption = "Katalog-Preislisten",
            NavigationGroup = "Märkte & Kataloge",
            CustomerAccessible = true,
            SortColumns = new[] { "CatalogId" },
            HelpText = "Hier legen Sie fest, aus welcher Preisliste in Sage die Preise eines Katalogs "
                + "kommen. Je Katalog ist genau eine Preisliste möglich. Wichtig: Die Währung der "
                + "Preisliste muss zur Währung des Katalogs passen – sonst überträgt der Connector für "
                + "diesen Katalog keine Preise.",
            Columns = new List<ConfigColumnDescriptor>
            {
                new()
                {
                    // CatalogId alone is the key, so each catalog can have only one price list
                    // row. The catalog choices come from "catalogs". ListeID is editable, not
                    // nullable, and uses the "PriceList" lookup.
                    ColumnName = "CatalogId",
                    Caption = "Katalog",
                    Kind = Data.Context.Sdk.Model.Config.ConfigColumnKind.Integer,
                    IsIdentityPart = true,
                    LookupKey = "Catalog",
                    LookupSourceTableKey = "catalogs",
                    Hint = "Der Katalog, für den die Preise gelten sollen. Kataloge pflegen Sie unter "
                        + "\"Kataloge\".",
                },
                new()
                {
                    ColumnName = "ListeID",
                    Caption = "Preisliste",
                    Kind = Data.Context.Sdk.Model.Config.ConfigColumnKind.Integer,
                    IsEditable = true,
                    LookupKey = "PriceList",
                    Hint = "Die Preisliste aus Sage, deren Preise für diesen Katalog nach Shopify "
                        + "übertragen werden.",
                },
            },
        };
}
