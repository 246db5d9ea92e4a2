using VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors;

namespace VelnoMex.Shopify.Sage100Connect.Web.Models.ConfigTable;

/// <summary>The rows of one configuration table, formatted for the list.</summary>
public sealed class ConfigTableListViewModel
{
    public required ConfigTableDescriptor Descriptor { get; init; }

    public required IReadOnlyList<string> Headers { get; init; }

    public required IReadOnlyList<ConfigTableRowViewModel> Rows { get; init; }

    public bool DatabaseReachable { get; init; } = true;
}

/// <summary>One row: its cells and the protected token that identifies it for edit and delete.</summary>
public sealed class ConfigTableRowViewModel
{
    public required IReadOnlyList<string> Cells { get; init; }

    public required string RowToken { get; init; }

    public int DuplicateCount { get; init; }
}
