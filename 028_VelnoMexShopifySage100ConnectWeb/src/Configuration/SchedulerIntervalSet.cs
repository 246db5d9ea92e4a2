namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration;

/// <summary>One read of the <c>Schedulers</c> section: the <c>DefaultInterval</c>
/// catch-all, the per-scheduler overrides and the disabled names, as separate
/// members rather than scattered placeholders.</summary>
public sealed class SchedulerIntervalSet
{
    public TimeSpan? DefaultInterval { get; init; }

    public IReadOnlyDictionary<string, TimeSpan> Intervals { get; init; }
        = new Dictionary<string, TimeSpan>(StringComparer.OrdinalIgnoreCase);

    /// <summary>Under the <c>Disabled</c> key of the <c>Schedulers</c> section.
    /// Entries are scheduler names.</summary>
    public IReadOnlyCollection<string> Disabled { get; init; } = [];
}
