using System;
using System.Collections.Generic;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Const;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;

namespace VelnoMex.Shopify.Sage100Connect.Web.Models.Settings;

/// <summary>A <see cref="ConfigSettingAdminRow"/> plus the dropdown option list for select-type
/// settings, so the view only reads prepared values.</summary>
public sealed class SettingsItemViewModel
{
    public required ConfigSettingAdminRow Row { get; init; }

    /// <summary>The selectable options for this setting; null when the setting has none.</summary>
    public IReadOnlyList<LookupItem>? Options { get; init; }

    /// <summary>True when loading <see cref="Options"/> failed.</summary>
    public bool SourceUnavailable { get; init; }

    /// <summary>True when this is a Csv setting whose value should be a multi-select over <see cref="Options"/>.</summary>
    public bool IsMultiSelect => Row.Type == ConfigSettingTypes.MultiSelect && Options is not null;

    /// <summary>Values currently selected for a multi-select, split from the CSV-shaped value.</summary>
    public IReadOnlyList<string> SelectedValues =>
        string.IsNullOrWhiteSpace(Row.Value)
            ? Array.Empty<string>()
            : Row.Value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
}
