/*
 * Per-model counters over change requests: a total, an unprocessed count, and counts looked up by
 * processing state or by request source.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;

namespace VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Contracts.Model;

public interface IConnectivityChangeRequestMetadata
{
    string ModelName { get; set; }

    int TotalCount { get; set; }

    int UnprocessedCount { get; set; }

    int GetCount(ConnectivityProcessingState state);

    int GetCount(ChangeRequestSource source);
}
