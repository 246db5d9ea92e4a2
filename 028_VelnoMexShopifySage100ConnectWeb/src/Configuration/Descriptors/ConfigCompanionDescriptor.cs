namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors;

/// <summary>
/// The single-record companion section of a configuration page.
/// <see cref="BuildLookup"/> reshapes a stored row, or none, into the field
/// map the page shows; <see cref="BuildRow"/> does the reverse from a
/// submitted field map.
/// </summary>
public sealed class ConfigCompanionDescriptor
{
    /// <summary>
    /// Key of the companion table.
    /// </summary>
    public required string TableKey { get; init; }

    public required string SectionCaption { get; init; }
    public required string SectionHelpText { get; init; }
    public required IReadOnlyList<ConfigColumnDescriptor> Columns { get; init; }
    public required Func<IReadOnlyDictionary<string, object?>, ConfigCompanionRow> BuildRow { get; init; }
    public required Func<IReadOnlyDictionary<string, object?>?, IReadOnlyDictionary<string, object?>> BuildLookup { get; init; }
}
