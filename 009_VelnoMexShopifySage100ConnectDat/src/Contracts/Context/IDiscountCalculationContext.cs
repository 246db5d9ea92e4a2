/*
 * Processes the discount update queue in chunks of a given size and writes a queue of changes
 * between a current and a latest change-tracking version.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;

public interface IDiscountCalculationContext
{
    Task<int> ProcessDiscountUpdatesAsync(int chunkSize);

    Task WriteLatestChangesQueueAsync(long currentChangeTrackingVersion, long latestChangeTrackingVersion);
}
