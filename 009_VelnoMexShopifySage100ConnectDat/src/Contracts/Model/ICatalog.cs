/*
 * A catalog names its shop and an optional market. It holds nullable Shopify catalog, publication
 * and price-list ids beside a pushed config hash.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;

/// <summary>
/// A Shopify catalog, keyed (Mandant, CatalogId).
/// </summary>
public interface ICatalog
{
    int CatalogId { get; set; }
    int Mandant { get; set; }
    short ShopId { get; set; }
    string CatalogKey { get; set; }
    int? MarketId { get; set; }
    string Title { get; set; }
    string CurrencyCode { get; set; }
    bool Enabled { get; set; }
    string Origin { get; set; }
    string? ShopifyCatalogId { get; set; }
    string? ShopifyPublicationId { get; set; }
    string? ShopifyPriceListId { get; set; }
    string? PushedConfigHash { get; set; }
}
