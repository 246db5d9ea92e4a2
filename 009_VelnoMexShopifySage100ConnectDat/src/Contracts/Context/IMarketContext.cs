using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;

/// <summary>
/// Stages Shopify market rows into <c>Global.Markets</c>. Every method is scoped to exactly
/// one mandant.
/// </summary>
public interface IMarketContext
{
    /// <summary>
    /// All market rows for one mandant and shop.
    /// </summary>
    Task<IMarket[]> GetMarketsAsync(int mandant, short shopId);

    /// <summary>
    /// Writes a Shopify market's id onto its already-staged Sage100 row.
    /// </summary>
    Task SaveShopifyMarketIdAsync(int mandant, int marketId, string shopifyMarketId);

    /// <summary>
    /// Writes a market's last-known desired-state fingerprint
    /// (<c>Markets.PushedConfigHash</c>).
    /// </summary>
    Task SaveMarketPushedHashAsync(int mandant, int marketId, string pushedConfigHash);

    /// <summary>
    /// Stages discovered markets into <c>Global.Markets</c>: inserts a row for a discovered
    /// market that has none and refreshes the one that does.
    /// </summary>
    Task<DiscoveryOutcome> UpsertDiscoveredMarketsAsync(int mandant, short shopId, IReadOnlyCollection<DiscoveredMarket> markets, CancellationToken cancellationToken);
}
