/*
 * Builds the configuration-table descriptor that maps shop order, address, position and customer
 * fields onto USER_ fields of ERP tables, for the configuration UI to consume. Create is a pure
 * factory that returns a fresh descriptor on every call, so callers cannot share or mutate one
 * instance. The descriptor enables only the Create and Delete capability flags and sorts rows by
 * Mandant, then ShopId, then ModelName. All five columns set IsIdentityPart, so a mapping row is
 * identified by the full combination of tenant, shop, model, source field and target field. Two
 * rows that differ only in UserField therefore count as distinct entries.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;

namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors.Tables;

/// <summary>
/// Deskriptor fuer die Tabelle "SC_Config_AdditionalMapping" - Zuordnung von Bestell-/Adress-/Positionsfeldern
/// des Onlineshops auf USER_-Felder von ERP-Erweiterungsdateien.
/// </summary>
public static class AdditionalMappingDescriptor
{
    /// <summary>
    /// Erstellt den Deskriptor fuer die Tabelle "SC_Config_AdditionalMapping".
    /// </summary>
    public static ConfigTableDescriptor Create() => new()
    {
        Key = "additional-fields",
        TableName = "[dbo].[SC_Config_AdditionalMapping]",
        Caption = "Zusatzfeld-Zuordnung",
        NavigationGroup = "Bestellungen (Shop → ERP)",
        Capabilities = ConfigTableCapabilities.Create | ConfigTableCapabilities.Delete,
        SortColumns = ["Mandant", "ShopId", "ModelName"],
        HelpText = "UserField ist ein USER_-Feld der Ziel-ERP-Tabelle (z. B. KHKVKBelege). " +
                   "ModelName ist eines von Order, OrderAddress, OrderPosition, OrderShippingCosts, OrderSurcharge, Customer. " +
                   "OrderField ist das Quellfeld im Shopify-Bestellmodell.",
        Columns =
        [
            new ConfigColumnDescriptor
            {
                // Mandant is the only column here with a LookupKey, pointing at the lookup named
                // "Mandant"; ShopId is also an integer identity key but sets no lookup.
                ColumnName = "Mandant",
                Caption = "Mandant",
                Kind = ConfigColumnKind.IntKey,
                IsIdentityPart = true,
                LookupKey = "Mandant",
            },
            new ConfigColumnDescriptor
            {
                ColumnName = "ShopId",
                Caption = "Shop",
                Kind = ConfigColumnKind.IntKey,
                IsIdentityPart = true,
            },
            new ConfigColumnDescriptor
            {
                ColumnName = "ModelName",
                Caption = "Modell",
                Kind = ConfigColumnKind.Text,
                IsIdentityPart = true,
                MaxLength = 50,
                Hint = "Order, OrderAddress, OrderPosition, OrderShippingCosts, OrderSurcharge, Customer",
            },
            new ConfigColumnDescriptor
            {
                ColumnName = "OrderField",
                Caption = "Bestellfeld",
                Kind = ConfigColumnKind.Text,
                IsIdentityPart = true,
                MaxLength = 100,
            },
            new ConfigColumnDescriptor
            {
                ColumnName = "UserField",
                Caption = "USER_-Feld der ERP-Tabelle",
                Kind = ConfigColumnKind.Text,
                IsIdentityPart = true,
                MaxLength = 250,
                Hint = "z. B. USER_Zahlungsreferenz (USER_-Feld von KHKVKBelege)",
            },
        ],
    };
}
