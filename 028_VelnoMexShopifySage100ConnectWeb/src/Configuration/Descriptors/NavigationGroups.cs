namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors;

/// <summary>
/// Defines the sidebar groups in their display order.
/// </summary>
public static class NavigationGroups
{
    /// <summary>The group for tables that feed orders from the shop into the ERP.</summary>
    public const string OrdersFromShop = "Bestellungen (Shop → ERP)";

    /// <summary>The group for tables that feed feedback from the ERP back to Shopify.</summary>
    public const string FeedbackToShop = "Rückmeldungen (ERP → Shopify)";

    /// <summary>The group for article related tables.</summary>
    public const string Articles = "Artikel";

    /// <summary>The group for tables that determine target markets and catalogs.</summary>
    public const string MarketsAndCatalogs = "Märkte & Kataloge";

    /// <summary>The group for the connector's own structure tables.</summary>
    public const string Structure = "Struktur";

    /// <summary>The group for administration functions.</summary>
    public const string Administration = "System";
}
