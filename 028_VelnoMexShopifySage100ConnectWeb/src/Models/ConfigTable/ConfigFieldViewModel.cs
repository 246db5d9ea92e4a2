using System;
using System.Collections.Generic;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;
using VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors;

namespace VelnoMex.Shopify.Sage100Connect.Web.Models.ConfigTable;

/// <summary>
/// One editable field: the target column descriptor, the posted/initial value, validation
/// feedback, and — for lookup columns — the resolved dropdown items.
/// </summary>
public sealed class ConfigFieldViewModel
{
    public required ConfigColumnDescriptor Column { get; init; }

    public string? Value { get; set; }

    /// <summary>
    /// A friendlier label for the value, when there is one; null otherwise.
    /// </summary>
    public string? DisplayValue { get; init; }

    /// <summary>The dropdown items for a lookup column; null otherwise.</summary>
    public IReadOnlyList<LookupItem>? LookupItems { get; init; }

    /// <summary>True when loading <see cref="LookupItems"/> failed: an error state, distinct from
    /// "no parent selected yet" (<see cref="IsWaitingForParent"/>) and from "loaded but currently empty" (<see cref="LookupEmpty"/>).</summary>
    public bool LookupLoadFailed { get; init; }

    /// <summary>Caption of the lookup source for the error message.</summary>
    public string? LookupSourceCaption { get; init; }

    /// <summary>True when an editable field's lookup failed to load.</summary>
    public bool LookupFailed => CanEdit && LookupLoadFailed;

    /// <summary>True when an independent lookup loaded successfully but is currently empty.</summary>
    public bool LookupEmpty => CanEdit && !LookupLoadFailed && !IsDependent && LookupItems is { Count: 0 };

    /// <summary>Client-side name (DOM <c>name</c> attribute) the view uses to wire the dependent dropdown to its parent; null when not applicable.</summary>
    public string? DependsOnInputName { get; init; }

    public string? DependsOnCaption { get; init; }

    public string? LookupUrl { get; init; }

    public bool IsDependent => Column.DependsOnColumn is not null;

    /// <summary>True when the column is nullable and is not a dependent column: its dropdown offers an "Unspecified" option.</summary>
    public bool ShowsNullOption => Column.IsNullable && !IsDependent;

    /// <summary>True for a dependent column whose lookup list is empty, which gets a placeholder instead of an options list or an error.</summary>
    public bool IsWaitingForParent => IsDependent && LookupItems is { Count: 0 };

    /// <summary>The <see cref="LookupItem.Value"/> that should be selected, or null when there is no meaningful selection (no items, no value, or a value that is not in the option set).</summary>
    public string? SelectedOptionValue
    {
        get
        {
            if (LookupItems is null || string.IsNullOrEmpty(Value))
                return null;

            foreach (var item in LookupItems)
                if (string.Equals(item.Value, Value, StringComparison.Ordinal))
                    return item.Value;

            foreach (var item in LookupItems)
                if (string.Equals(item.Value, Value, StringComparison.OrdinalIgnoreCase))
                    return item.Value;

            return null;
        }
    }

    /// <summary>False for columns that cannot be edited.</summary>
    public bool CanEdit { get; init; }

    public string? Error { get; set; }

    /// <summary>The form field/request key, namespaced so host/framework fields can never collide.</summary>
    public string InputName => "f_" + Column.ColumnName;

    /// <summary>Group this field belongs to, or null for ungrouped fields.</summary>
    public string? SectionCaption { get; init; }

    public string? SectionHelpText { get; init; }
}
