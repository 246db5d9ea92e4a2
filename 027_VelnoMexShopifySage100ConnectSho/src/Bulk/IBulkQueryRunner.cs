/*
 * Contract for running a bulk query for one shop. The runner hands the typed result lines, as an
 * async stream, to a consumer supplied by the caller, and it reports how the run ended.
 */
namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Bulk;

public interface IBulkQueryRunner
{
    Task<BulkQueryOutcome> RunAsync<TLine>(
        short shopId,
        string query,
        Func<IAsyncEnumerable<TLine>, CancellationToken, Task> consumeAsync,
        CancellationToken cancellationToken)
        where TLine : class;
}
