using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Search;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Configuration;

/// <summary>
///     Read-only access to per-shop configuration used by the order import pipeline.
/// </summary>
public interface IOrderImportOptions
{
    /// <summary>Builds the Shopify order query criteria for a given shop.</summary>
    /// <param name="shopId">Identifier of the shop.</param>
    /// <param name="utcNow">The current UTC timestamp.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task<OrderImportCriteria> GetCriteriaAsync(
        short shopId,
        DateTime utcNow,
        CancellationToken cancellationToken
    );

    /// <summary>Whether order metafields should be written back to the Sage document.</summary>
    Task<bool> IsMetafieldWriteBackEnabledAsync(short shopId, CancellationToken cancellationToken);
}
