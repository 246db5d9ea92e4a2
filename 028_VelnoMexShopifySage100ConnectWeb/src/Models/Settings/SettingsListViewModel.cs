using System.Collections.Generic;
using System.Linq;
using VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors;

namespace VelnoMex.Shopify.Sage100Connect.Web.Models.Settings;

/// <summary>Parameters for the settings page.</summary>
public sealed class SettingsListViewModel
{
    public required ConfigTableDescriptor Descriptor { get; init; }

    public required IReadOnlyList<IGrouping<string, SettingsItemViewModel>> Groups { get; init; }

    /// <summary>False when populating the list failed; error is shown in layout.</summary>
    public bool DatabaseReachable { get; init; } = true;
}
