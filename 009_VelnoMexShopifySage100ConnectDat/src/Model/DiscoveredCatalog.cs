namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;

/// <summary>
/// One catalog Shopify reported — either fresh off the wire (<c>SageEntityClass.FetchCatalogs</c>)
/// or a previously-saved <c>ShopifyCatalog</c> row. Discovery (<see cref="SageEntityContext.RunCatalogDiscoveryAsync"/>)
/// cross-references these against the live Sage <c>ARCustomer</c> price-list assignments to decide
/// what the operator is shown and what gets persisted / applied.
/// </summary>
/// <param name="ShopifyCatalogId">The raw Shopify catalog GID.</param>
/// <param name="Title">The catalog's display title (Shopify side).</param>
/// <param name="Enabled">Whether the catalog is currently enabled in Shopify.</param>
/// <param name="ShopifyPublicationId">The catalog's primary publication GID (products reach customers through publications, so a catalog with none has no visible products).</param>
/// <param name="ShopifyPriceListId">The catalog's price-list GID — the X in <c>ARCustomer.Udf_SHOPIFY_PRICE_LIST</c>.</param>
/// <param name="CurrencyCode">The price list's fixed currency.</param>
/// <param name="ShopifyMarketId">The market GID this catalog is attached to (required for discoverability).</param>
public record DiscoveredCatalog(
    string ShopifyCatalogId,
    string Title,
    bool Enabled,
    string? ShopifyPublicationId,
    string? ShopifyPriceListId,
    string? CurrencyCode,
    string? ShopifyMarketId);
