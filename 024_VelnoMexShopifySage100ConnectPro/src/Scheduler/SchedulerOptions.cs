namespace VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Scheduler;

/// <summary>
/// Per-scheduler tuning, bound from the plugin's config section. Both overrides are keyed
/// by scheduler name (see <see cref="ChangeTrackingSchedulerBase.SchedulerName"/>) and
/// optional - without an entry a scheduler keeps its own coded default.
/// </summary>
public class SchedulerOptions
{
    public const string SectionName = "Schedulers";

    /// <summary>
    /// Pass-interval overrides, e.g. { "ArticleTransmissionScheduler": "00:00:05" }.
    /// </summary>
    public Dictionary<string, TimeSpan> Intervals { get; set; } = [];

    /// <summary>
    /// Batch-size overrides.
    /// </summary>
    public Dictionary<string, int> BatchSizes { get; set; } = [];

    /// <summary>
    /// Schedulers that must not be started at all, matched exactly (case-insensitively)
    /// against <see cref="ChangeTrackingSchedulerBase.SchedulerName"/>.
    /// </summary>
    public HashSet<string> Disabled { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Plugin-wide default pass-interval override for schedulers without their own entry.
    /// </summary>
    public TimeSpan? DefaultInterval { get; set; }

    public TimeSpan ResolveInterval(string schedulerName, TimeSpan hardCodedDefault)
    {
        foreach ((string name, TimeSpan interval) in Intervals)
        {
            if (name.Equals(schedulerName, StringComparison.OrdinalIgnoreCase) &&
                interval > TimeSpan.Zero)
            {
                return interval;
            }
        }

        return DefaultInterval is { } pluginDefault && pluginDefault > TimeSpan.Zero
            ? pluginDefault
            : hardCodedDefault;
    }

    public int ResolveBatchSize(string schedulerName, int hardCodedDefault)
    {
        foreach ((string name, int batchSize) in BatchSizes)
        {
            if (name.Equals(schedulerName, StringComparison.OrdinalIgnoreCase) &&
                batchSize > 0)
            {
                return batchSize;
            }
        }

        return hardCodedDefault;
    }

    public bool IsDisabled(string schedulerName)
    {
        if (string.IsNullOrWhiteSpace(schedulerName))
        {
            return false;
        }

        foreach (string disabled in Disabled)
        {
            if (!string.IsNullOrWhiteSpace(disabled) &&
                disabled.Trim().Equals(schedulerName.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }
}
