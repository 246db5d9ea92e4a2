/*
 * Defines the customer-editable catalog table under "Märkte & Kataloge", sorted by ShopId and
 * CatalogKey. IdentityMode and Capabilities are not set, so they keep their defaults: the enum's
 * default value and All. The catalog price list and discount list descriptors point at this table
 * through LookupSourceTableKey "catalogs".
 */
using System.Collections.Generic;

namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors.Tables;

public static class CatalogDescriptor
{
    /// <summary>
    /// The columns Mandant, ShopId and CatalogKey are identity parts and are not editable, so per
    /// the hint a short name cannot be changed after creation. MarketId, Title, CurrencyCode and
    /// Enabled are editable. Origin and ShopifyCatalogId set no flags, so they reach the schema as
    /// neither editable nor nullable.
    /// </summary>
    public static ConfigTableDescriptor Create() =>
        new()
        {
            Key = "catalogs",
            TableName = "[dbo].[SC_Config_Catalog]",
            Caption = "Kataloge",
            NavigationGroup = "Märkte & Kataloge",
            CustomerAccessible = true,
            SortColumns = new[] { "ShopId", "CatalogKey" },
            HelpText = "Ein Katalog bestimmt, mit welchen Preisen eine Gruppe von Artikeln in einem "
                + "Markt angeboten wird. Beispiel: für den Markt Schweiz ein Katalog in Franken. Welche "
                + "Artikel dazugehören, legen Sie unter \"Artikel-Freigabe\" fest; aus welcher Preisliste "
                + "die Preise kommen, unter \"Katalog-Preislisten\". Kataloge, die bereits in Shopify "
                + "angelegt wurden, erscheinen hier automatisch und sollten nicht geändert werden.",
            Columns = new List<ConfigColumnDescriptor>
            {
                new()
                {
                    // MarketId draws its choices from the "markets" table and sets DependsOnColumn
                    // "ShopId", so the chosen shop limits the markets offered. The hint says
                    // ShopifyCatalogId is empty for a new catalog, yet the column does not set
                    // IsNullable. Every column's caption lacks "(ERP)", and the help text is set,
                    // so the registry accepts the descriptor.
                    ColumnName = "Mandant",
                    Caption = "Mandant",
                    Kind = Data.Context.Sdk.Model.Config.ConfigColumnKind.Integer,
                    IsIdentityPart = true,
                    LookupKey = "Mandant",
                    Hint = "Die Firma in Sage, zu der der Katalog gehört. Im Normalfall gibt es nur eine "
                        + "Auswahl.",
                },
                new()
                {
                    ColumnName = "ShopId",
                    Caption = "Shop",
                    Kind = Data.Context.Sdk.Model.Config.ConfigColumnKind.Integer,
                    IsIdentityPart = true,
                    LookupKey = "Shop",
                    Hint = "Der Shopify-Shop, für den der Katalog gilt. Im Normalfall gibt es nur eine "
                        + "Auswahl.",
                },
                new()
                {
                    ColumnName = "CatalogKey",
                    Caption = "Kurzname",
                    Kind = Data.Context.Sdk.Model.Config.ConfigColumnKind.Text,
                    IsIdentityPart = true,
                    MaxLength = 100,
                    Hint = "Frei wählbarer, kurzer Name zum Wiedererkennen, z. B. ch-standard. Er wird nur "
                        + "intern verwendet – Ihre Kunden sehen im Shop den Titel. Er muss eindeutig sein und "
                        + "lässt sich später nicht mehr ändern.",
                },
                new()
                {
                    ColumnName = "MarketId",
                    Caption = "Markt",
                    Kind = Data.Context.Sdk.Model.Config.ConfigColumnKind.Integer,
                    IsEditable = true,
                    IsNullable = true,
                    LookupKey = "Market",
                    LookupSourceTableKey = "markets",
                    DependsOnColumn = "ShopId",
                    NullOptionCaption = "(kein Markt)",
                    Hint = "Für welchen Markt dieser Katalog gilt. Märkte pflegen Sie unter \"Märkte\". "
                        + "Lässt sich auch nachträglich ändern; die Zuordnung wird dann beim nächsten "
                        + "Abgleich an Shopify übertragen.",
                },
                new()
                {
                    ColumnName = "Title",
                    Caption = "Titel",
                    Kind = Data.Context.Sdk.Model.Config.ConfigColumnKind.Text,
                    IsEditable = true,
                    IsNullable = true,
                    MaxLength = 255,
                    Hint = "Bezeichnung des Katalogs, z. B. \"Schweiz Standard\". Darf jederzeit "
                        + "geändert werden.",
                },
                new()
                {
                    ColumnName = "CurrencyCode",
                    Caption = "Währung",
                    Kind = Data.Context.Sdk.Model.Config.ConfigColumnKind.Text,
                    IsEditable = true,
                    IsNullable = true,
                    MaxLength = 3,
                    LookupKey = "Currency",
                    NullOptionCaption = "(keine)",
                    Hint = "Währung, in der die Preise dieses Katalogs gelten. Sie muss zur Währung der "
                        + "Preisliste passen, die Sie unter \"Katalog-Preislisten\" zuordnen.",
                },
                new()
                {
                    ColumnName = "Enabled",
                    Caption = "Aktiv",
                    Kind = Data.Context.Sdk.Model.Config.ConfigColumnKind.Boolean,
                    IsEditable = true,
                    Hint = "Nur aktive Kataloge werden an Shopify übertragen. Zum vorübergehenden "
                        + "Stilllegen den Haken entfernen, statt den Katalog zu löschen.",
                },
                new()
                {
                    ColumnName = "Origin",
                    Caption = "Herkunft",
                    Kind = Data.Context.Sdk.Model.Config.ConfigColumnKind.Text,
                    Hint = "Zeigt an, ob der Katalog hier angelegt wurde (\"Local\") oder aus Shopify "
                        + "übernommen wurde (\"Shopify\"). Wird automatisch gesetzt.",
                },
                new()
                {
                    ColumnName = "ShopifyCatalogId",
                    Caption = "Shopify-ID",
                    Kind = Data.Context.Sdk.Model.Config.ConfigColumnKind.Text,
                    Hint = "Interne Kennung aus Shopify. Wird automatisch eingetragen, sobald der Katalog "
                        + "übertragen wurde – bei einem neuen Katalog ist das Feld noch leer.",
                },
            },
        };
}
