namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;

/// <summary>
/// GUI-facing write path onto the product-variant price queue
/// (<c>Queues.ProductVariantPriceCalcQueue</c>).
/// </summary>
public interface IPriceCalculationContext
{
    /// <summary>
    /// Processes the queued price updates in chunks of <paramref name="chunkSize"/>.
    /// </summary>
    Task<int> ProcessPriceUpdatesAsync(int chunkSize);

    /// <summary>
    /// Discovers price edits between <paramref name="currentChangeTrackingVersion"/> and
    /// <paramref name="latestChangeTrackingVersion"/> and writes them to the queue.
    /// </summary>
    Task WriteLatestChangesQueueAsync(long currentChangeTrackingVersion, long latestChangeTrackingVersion);
}
