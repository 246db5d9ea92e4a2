/*
 * Describes the table of extra credit-style gateway names per shop. A single factory builds the
 * descriptor, and each row holds only ShopId and Gateway, sorted in that order.
 */
namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors.Tables;

using global::VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;

/// <summary>
/// Beschreibt die Tabelle SC_Config_MediumOfPaymentGatewayMapping — die ZUSÄTZLICHEN
/// Gutschein-Gateways je Shop (ergänzend zu den drei intern geführten).
/// </summary>
public static class MediumOfPaymentGatewayMappingDescriptor
{
    /// <summary>
    /// Both columns are identity parts and neither is editable, so maintaining this table comes
    /// down to adding and removing rows. No Capabilities value is set here. ShopId uses the Shop
    /// lookup, as the markets descriptor does. Gateway holds up to 100 characters and is compared
    /// against the reported name as written.
    /// </summary>
    public static ConfigTableDescriptor Create() => new()
    {
        Key = "payment-medium-gateways",
        TableName = "[dbo].[SC_Config_MediumOfPaymentGatewayMapping]",

        Caption = "Zahlungsmittel-Gateways",
        NavigationGroup = "Bestellungen (Shop → ERP)",

        HelpText = "Zahlungsarten, bei denen der Kunde bereits vorhandenes Guthaben einlöst statt eine Zahlungsart zu wählen — Geschenkkarte und Store Credit. Solche Zahlungen werden im Sage-Beleg zu einer negativen Artikelposition (Artikelnummer aus dem Setting \"Artikelnummer für Wertgutscheine\") und dürfen nie zur Zahlungsbedingung werden, sonst wäre der offene Posten zu hoch. Die Namen gift_card, store_credit und store-credit kennt der Connector selbst; diese Tabelle kann sie nur ERGÄNZEN und nicht abschalten. Normalfall ist deshalb eine leere Tabelle. Eine Zeile braucht es nur, wenn Shopify einen abweichenden Namen meldet: Der Import scheitert dann mit einer fehlenden Zahlungsbedingung, und im Log steht der tatsächliche Gateway-Name — genau der gehört hier eingetragen. Wirkt ohne Neustart, spätestens beim nächsten Importlauf.",

        SortColumns = ["ShopId", "Gateway"],

        Columns =
        [
            new() { ColumnName = "ShopId", Caption = "Shop", Kind = ConfigColumnKind.Integer, IsIdentityPart = true, LookupKey = "Shop" },
            new() { ColumnName = "Gateway", Caption = "Gateway", Kind = ConfigColumnKind.Text, IsIdentityPart = true, MaxLength = 100, Hint = "Gateway-Name genau wie von Shopify gemeldet, z. B. gift_card" },
        ],
    };
}
