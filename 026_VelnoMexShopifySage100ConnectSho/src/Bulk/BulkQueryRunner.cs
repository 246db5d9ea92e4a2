using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Const;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Bulk;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Bulk;

internal class BulkQueryRunner : IBulkQueryRunner
{
    private readonly Lazy<IGraphQLClientFactory> _clientFactory;
    private readonly Lazy<IBulkResultReader> _resultReader;
    private readonly ILogger<BulkQueryRunner> _logger;
    /// <summary>
    /// How long to keep asking Shopify about a bulk query we made.
    /// </summary>
    private static readonly TimeSpan Patience = TimeSpan.FromMinutes(30);
    private static readonly TimeSpan FirstPollDelay = TimeSpan.FromSeconds(2);
    private static readonly TimeSpan MaximumPollDelay = TimeSpan.FromSeconds(30);

    public BulkQueryRunner(
        Lazy<IGraphQLClientFactory> clientFactory,
        Lazy<IBulkResultReader> resultReader,
        ILogger<BulkQueryRunner> logger)
    {
        _clientFactory = clientFactory;
        _resultReader = resultReader;
        _logger = logger;
    }

    public async Task<BulkQueryOutcome> RunAsync<TLine>(short shopId, string query, Func<IAsyncEnumerable<TLine>, CancellationToken, Task> consumeAsync, CancellationToken cancellationToken)
        where TLine : class
    {
        var client = _clientFactory.Value.GetBulkOperationClient(shopId);

        //
        // One bulk operation can be running per shop. A pending bulk query with the same text as
        // this one is adopted and read instead of starting another. A pending one with different
        // text is not ours; it is left alone and this cycle is skipped.
        //
        var current = await client.GetCurrentAsync(BulkOperationKind.Query, cancellationToken);
        var (foreign, adoptable, held) = ResolveAdoption(current, query);

        if (foreign)
        {
            _logger.LogInformation("Shop {ShopId} is running a bulk query that is not ours ({BulkId}); skipping this cycle.", shopId, current?.Id);
            return new BulkQueryOutcome
            {
                Kind = BulkQueryOutcomeKind.SkippedForeignOperation,
                BulkId = current?.Id,
                Message = "A foreign bulk query is running on this shop."
            };
        }

        string? bulkId = adoptable;

        if (string.IsNullOrWhiteSpace(bulkId))
        {
            var queryResponse = await client.RunQueryAsync(query, cancellationToken);

            bulkId = queryResponse.BulkOperation?.BulkOperation?.Id;

            if (string.IsNullOrWhiteSpace(bulkId))
            {
                return new BulkQueryOutcome
                {
                    Kind = BulkQueryOutcomeKind.Failed,
                    Message = "Shopify accepted the bulk query but returned no operation id."
                };
            }

            _logger.LogInformation("Started bulk query {BulkId} on shop {ShopId}.", bulkId, shopId);
        }
        else
        {
            _logger.LogInformation("Adopting the bulk query {BulkId} already running on shop {ShopId}; it was started by an earlier cycle that did not get to read its result.", bulkId, shopId);
        }

        var result = await WaitForResultAsync(client, bulkId, cancellationToken);

        if (result is null)
        {
            return new BulkQueryOutcome
            {
                Kind = BulkQueryOutcomeKind.TimedOut,
                BulkId = bulkId,
                WasAdopted = held,
                Message = $"The bulk query did not finish within {Patience.TotalMinutes} minutes."
            };
        }

        if (!"COMPLETED".Equals(result.Status, StringComparison.OrdinalIgnoreCase) || string.IsNullOrWhiteSpace(result.Url))
        {
            return new BulkQueryOutcome
            {
                Kind = BulkQueryOutcomeKind.Failed,
                BulkId = bulkId,
                ObjectCount = result.ObjectCount,
                WasAdopted = held,
                Message = $"The bulk query ended as '{result.Status}' ({result.ErrorCode ?? "no error code"})."
            };
        }

        await consumeAsync(_resultReader.Value.ReadLinesAsync<TLine>(result.Url, cancellationToken), cancellationToken);

        return new BulkQueryOutcome
        {
            Kind = BulkQueryOutcomeKind.Completed,
            BulkId = bulkId,
            ObjectCount = result.ObjectCount,
            WasAdopted = held
        };
    }

    /// <summary>
    /// Which bulk query should this cycle run and read, if any.
    ///
    /// A pending bulk query whose text is this one is adopted instead of starting another.
    /// A pending query with different text is reported as foreign, and this cycle defers.
    /// </summary>
    private static (bool foreignQueryPending, string? adoptedBulkId, bool held) ResolveAdoption(BulkStatusDto? current, string query)
    {
        if (current is null || !BulkOperationStatuses.IsPending(current.Status))
        {
            return (false, null, false);
        }

        if (!string.Equals(current.Query?.Trim(), query.Trim(), StringComparison.Ordinal))
        {
            return (true, null, false);
        }

        return (false, current.Id, true);
    }

    /// <summary>
    /// Poll until Shopify says the bulk query is no longer running, backing off between polls.
    ///
    /// Returns null if no status is returned or the patience above runs out first, which leaves
    /// the bulk query running for the next cycle to pick up.
    /// </summary>
    private async Task<BulkStatusDto?> WaitForResultAsync(IBulkOperationClient client, string bulkId, CancellationToken cancellationToken)
    {
        var deadline = DateTime.Now + Patience;
        var delay = FirstPollDelay;

        while (DateTime.Now < deadline)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var status = await client.GetStateAsync(bulkId, cancellationToken);

            if (status is null)
            {
                return null;
            }

            if (!BulkOperationStatuses.IsPending(status.Status))
            {
                return status;
            }

            await Task.Delay(delay, cancellationToken);

            delay = delay < MaximumPollDelay ? TimeSpan.FromTicks(Math.Min(delay.Ticks * 2, MaximumPollDelay.Ticks)) : MaximumPollDelay;
        }

        return null;
    }
}
