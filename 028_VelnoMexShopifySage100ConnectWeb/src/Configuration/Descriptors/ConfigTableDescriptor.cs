/*
 * Describes one configuration table for the web editor: its database table, its German captions
 * and help text, its columns, how rows are identified, and optional notices. The registry builds
 * and checks these descriptors, and the schema factory copies the storage-related parts into a
 * ConfigTableSchema.
 */
using System;
using System.Collections.Generic;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;

namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors;

public sealed class ConfigTableDescriptor
{
    public required string Key { get; init; }
    public required string TableName { get; init; }
    public required string Caption { get; init; }
    public required string HelpText { get; init; }
    public required IReadOnlyList<ConfigColumnDescriptor> Columns { get; init; }
    public required string NavigationGroup { get; init; }
    public ConfigRowIdentityMode IdentityMode { get; init; }
    public string? WarningText { get; init; }
    public string? AutoCreatedNotice { get; init; }
    public string? RestartNotice { get; init; }
    public string? CustomRoute { get; init; }
    /// <summary>
    /// A descriptor counts as generic only when CustomRoute is null. The registry's column checks
    /// run only on generic descriptors.
    /// </summary>
    public bool IsGeneric => CustomRoute == null;

    /// <summary>
    /// Capabilities defaults to All. A descriptor that wants to limit editing must set it, as the
    /// carrier mapping does with Update | Delete.
    /// </summary>
    public ConfigTableCapabilities Capabilities { get; init; } = ConfigTableCapabilities.All;
    public IReadOnlyList<string> SortColumns { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Ob der Kunde diese Tabelle selbst pflegen darf. Vorgabe ist die SICHERE: ein neuer
    /// Deskriptor ist ohne bewusste Entscheidung nicht öffentlich.
    /// </summary>
    public bool CustomerAccessible { get; init; }

    public ConfigCompanionDescriptor? Companion { get; init; }
}
