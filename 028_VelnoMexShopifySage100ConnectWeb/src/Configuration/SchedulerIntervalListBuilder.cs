using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Scheduling;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Scheduler;
using VelnoMex.Shopify.Sage100Connect.Web.Models.Scheduler;

namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration;

/// <summary>
/// Merges the loaded schedulers, the configured interval overrides and the
/// disabled names into the one list the tab shows.
///
/// <para>Merged, because no single source is complete. The union of all three is
/// what an administrator needs to see - and in particular an orphaned override
/// entry must never disappear silently.</para>
///
/// <para>Kept free of view, controller and filesystem state so the screen's rules
/// can be verified without building either.</para>
/// </summary>
public static class SchedulerIntervalListBuilder
{
    public static IReadOnlyList<SchedulerIntervalViewModel> Build(
        IEnumerable<IChangeTrackingScheduler> schedulers,
        SchedulerIntervalSet configured)
    {
        // The effective-interval preview resolves through the same options
        // type the scheduler itself uses.
        SchedulerOptions options = new()
        {
            DefaultInterval = configured.DefaultInterval,
            Intervals = new Dictionary<string, TimeSpan>(configured.Intervals, StringComparer.OrdinalIgnoreCase),
            Disabled  = new HashSet<string>(configured.Disabled, StringComparer.OrdinalIgnoreCase),
        };

        // More than one scheduler of the same name must not break this callback:
        // grouping first keeps the screen rendering even in that broken state.
        Dictionary<string, TimeSpan?> defaultsByName = schedulers
            .GroupBy(scheduler => scheduler.Name, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(
                group => group.Key,
                group => group.Select(x => x.DefaultInterval).FirstOrDefault(x => x.HasValue),
                StringComparer.OrdinalIgnoreCase);

        // One row per name from any source, sorted by name ignoring case.
        return defaultsByName.Keys
            .Concat(configured.Intervals.Keys)
            .Concat(configured.Disabled)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(name => name, StringComparer.OrdinalIgnoreCase)
            .Select(name => BuildRow(name, defaultsByName, configured, options))
            .ToArray();
    }

    private static SchedulerIntervalViewModel BuildRow(
        string name,
        IReadOnlyDictionary<string, TimeSpan?> defaultsByName,
        SchedulerIntervalSet configured,
        SchedulerOptions options)
    {
        bool hasOverride = configured.Intervals.TryGetValue(name, out TimeSpan value);

        defaultsByName.TryGetValue(name, out TimeSpan? builtInDefault);

        return new SchedulerIntervalViewModel
        {
            Name             = name,
            Caption          = KnownSchedulers.All
                                  .FirstOrDefault(scheduler => scheduler.Name.Equals(name, StringComparison.OrdinalIgnoreCase))?.Caption
                               ?? name,
            Value            = hasOverride ? Format(value) : string.Empty,
            IsConfigured     = hasOverride,
            // What the next run would use: exactly the resolution the scheduler
            // itself makes, so the preview can never describe a different value
            // than the one that is then actually used.
            EffectiveInterval = ResolveEffectiveInterval(name, builtInDefault, options),
            IsOrphaned       = !defaultsByName.ContainsKey(name),
            IsDisabled       = options.IsDisabled(name),
        };
    }

    private static string ResolveEffectiveInterval(string name, TimeSpan? builtInDefault, SchedulerOptions options)
    {
        // Only the scheduler itself knows its built-in default. A scheduler that
        // is loaded right now supplies one even without an override; an orphaned
        // override does not, and then its own override or an explicit global
        // default decides, so no run interval is ever invented for it.
        return builtInDefault is { } fallback
            ? Format(options.ResolveInterval(name, fallback))
            : options.Intervals.TryGetValue(name, out TimeSpan ownInterval)
                ? Format(ownInterval)
                : options.DefaultInterval is { } sharedDefault
                    ? Format(sharedDefault)
                    : string.Empty;
    }

    /// <summary>One format for every place a run interval is shown or stored:
    /// the list preview and <c>appsettings.json</c>, so the two cannot drift
    /// apart.</summary>
    public static string Format(TimeSpan interval)
    {
        return interval.ToString("c");
    }
}
