using VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors;

namespace VelnoMex.Shopify.Sage100Connect.Web.Models.ConfigTable;

/// <summary>The create or edit form of one configuration table row.</summary>
public sealed class ConfigTableEditViewModel
{
    public required ConfigTableDescriptor Descriptor { get; init; }

    public required IReadOnlyList<ConfigFieldViewModel> Fields { get; init; }

    public bool IsCreate { get; init; }

    public string? RowToken { get; init; }

    public string? ErrorMessage { get; init; }
}
