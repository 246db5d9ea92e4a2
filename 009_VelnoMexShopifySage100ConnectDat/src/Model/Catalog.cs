/*
 * Holds one catalog row as plain settable properties. CatalogKey, Title and CurrencyCode default
 * to empty strings and Origin defaults to "Local". MarketId, the Shopify identifiers and the
 * pushed configuration hash stay null until set.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;

/// <summary>
/// One row of <c>SC_Config_Catalog</c>. See <see cref="ICatalog"/> for the row contract.
/// </summary>
public class Catalog : ICatalog
{
    public int CatalogId { get; set; }
    public int Mandant { get; set; }
    public short ShopId { get; set; }
    public string CatalogKey { get; set; } = string.Empty;
    public int? MarketId { get; set; }
    public string Title { get; set; } = string.Empty;
    public string CurrencyCode { get; set; } = string.Empty;
    public bool Enabled { get; set; }
    public string Origin { get; set; } = "Local";
    public string? ShopifyCatalogId { get; set; }
    public string? ShopifyPublicationId { get; set; }
    public string? ShopifyPriceListId { get; set; }
    public string? PushedConfigHash { get; set; }
}
