namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;

/// <summary>
/// One market Shopify reported — either fresh off the wire (<c>SageEntityClass.FetchMarkets</c>) or
/// a previously-saved <c>ShopifyMarket</c> row. Discovery (<see cref="SageEntityContext.RunCatalogDiscoveryAsync"/>)
/// cross-references the saved <see cref="VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model.IMarket"/>
/// rows against the live Shopify domain on <see cref="ShopifyMarketId"/> to decide what the operator is shown,
/// and renormalizes the saved rows in place when metadata drifted or markets were added/removed/renamed.
/// </summary>
/// <param name="ShopifyMarketId">The raw Shopify market GID — discovery's correlation key.</param>
/// <param name="Name">The market's display name.</param>
/// <param name="Handle">The market's stable handle.</param>
/// <param name="CountryCodes">Sorted, comma-separated ISO 3166-1 alpha-2 country set.</param>
/// <param name="Enabled">Whether the market is enabled in Shopify.</param>
public record DiscoveredMarket(
    string ShopifyMarketId,
    string Name,
    string Handle,
    string CountryCodes,
    bool Enabled);
