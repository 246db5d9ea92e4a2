/*
 * Summarizes the change requests for one model: a total count, an unprocessed count, and counts
 * split by processing state and by source. The split counts are filled through internal setters
 * and read back as zero for anything never set.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Contracts.Model;

namespace VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Model;

public class ChangeRequestMetadata : IConnectivityChangeRequestMetadata
{
    private readonly IDictionary<ConnectivityProcessingState, int> _stateCounts =
        new Dictionary<ConnectivityProcessingState, int>();

    private readonly IDictionary<ChangeRequestSource, int> _sourceCounts =
        new Dictionary<ChangeRequestSource, int>();

    public string ModelName { get; set; } = "";

    public int TotalCount { get; set; }

    public int UnprocessedCount { get; set; }

    /// <summary>
    /// A missing key yields 0, so a state that was never set reads the same as a state with no
    /// requests.
    /// </summary>
    public int GetCount(ConnectivityProcessingState state)
    {
        if (!_stateCounts.TryGetValue(state, out var count))
            return 0;
        return count;
    }

    public int GetCount(ChangeRequestSource source)
    {
        if (!_sourceCounts.TryGetValue(source, out var count))
            return 0;
        return count;
    }

    /// <summary>
    /// Overwrites rather than accumulates: calling it with 3 and then 5 for the same state leaves
    /// 5.
    /// </summary>
    internal void AddCount(ConnectivityProcessingState state, int count)
    {
        _stateCounts[state] = count;
    }

    internal void AddCount(ChangeRequestSource source, int count)
    {
        _sourceCounts[source] = count;
    }
}
