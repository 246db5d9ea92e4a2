using System.Collections.Generic;
using System.Linq;

namespace VelnoMex.Shopify.Sage100Connect.Web.Models.Scheduler;

/// <summary>Everything the Scheduler page needs to render the configurable entry points
/// and their values.</summary>
public sealed class SchedulerIntervalListViewModel
{
    public required IReadOnlyList<SchedulerIntervalViewModel> Intervals { get; init; }

    /// <summary>The default/fallback interval; empty when not set.</summary>
    public string DefaultInterval { get; set; } = string.Empty;

    public string? DefaultIntervalError { get; set; }

    /// <summary>Link to the settings page; null when there is none to link to.</summary>
    public string? SettingsPath { get; set; }

    public bool CanWrite { get; set; }

    public string? ErrorMessage { get; set; }

    public bool HasErrors =>
        ErrorMessage is not null
        || DefaultIntervalError is not null
        || Intervals.Any(interval => interval.Error is not null);
}

/// <summary>One configurable entry point and its value.</summary>
public sealed class SchedulerIntervalViewModel
{
    public required string Name { get; init; }

    public required string Caption { get; init; }

    /// <summary>The interval that is in effect for this entry point.</summary>
    public string EffectiveInterval { get; init; } = string.Empty;

    /// <summary>True when a stored row exists for this entry point's name.</summary>
    public bool IsConfigured { get; init; }

    /// <summary>True when this entry is flagged as orphaned.</summary>
    public bool IsOrphaned { get; init; }

    /// <summary>True when this entry point's interval is disabled.</summary>
    public bool IsDisabled { get; init; }

    public string Value { get; set; } = string.Empty;

    public string? Error { get; set; }

    /// <summary>The form field/request key, namespaced so host/framework fields can never collide.</summary>
    public string InputName => "interval_" + Name;
}
