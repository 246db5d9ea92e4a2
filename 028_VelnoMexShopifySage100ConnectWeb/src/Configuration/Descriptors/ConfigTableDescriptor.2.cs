using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;

namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors;

/// <summary>
/// Describes a configuration table and its metadata.
/// </summary>
public sealed record ConfigTableDescriptor
{
    /// <summary>Unique key for the table.</summary>
    public required string Key { get; init; }

    /// <summary>Fully qualified table name.</summary>
    public required string TableName { get; init; }

    /// <summary>Display caption.</summary>
    public required string Caption { get; init; }

    /// <summary>Navigation group.</summary>
    public required string NavigationGroup { get; init; }

    /// <summary>Optional help text.</summary>
    public string? HelpText { get; init; }

    /// <summary>Column descriptors for the table.</summary>
    public required IReadOnlyList<ConfigColumnDescriptor> Columns { get; init; }

    /// <summary>Optional list of sortable columns.</summary>
    public IReadOnlyList<string>? SortColumns { get; init; }

    /// <summary>Optional default sort column.</summary>
    public string? DefaultSort { get; init; }

    /// <summary>Allowed create/update/delete capabilities.</summary>
    public ConfigTableCapabilities Capabilities { get; init; } = ConfigTableCapabilities.All;

    /// <summary>Optional explicit route. Otherwise the table key is used.</summary>
    public string? CustomRoute { get; init; }

    /// <summary>Optional SQL script to seed the table.</summary>
    public string? SeedScript { get; init; }

    /// <summary>Optional warning text shown in list and edit dialog.</summary>
    public string? WarningText { get; init; }

    /// <summary>Optional notice that changes take effect only after a restart.</summary>
    public string? RestartNotice { get; init; }
}

/// <summary>
/// Defines which generated actions are allowed for a table.
/// </summary>
[Flags]
public enum ConfigTableCapabilities
{
    /// <summary>No generated writes are allowed.</summary>
    None = 0,

    /// <summary>Generated tables allow creating rows.</summary>
    Create = 1,

    /// <summary>Generated tables allow editing rows.</summary>
    Update = 2,

    /// <summary>Generated tables allow deleting rows.</summary>
    Delete = 4,

    /// <summary>Generated tables allow create, edit and delete.</summary>
    All = Create | Update | Delete
}
