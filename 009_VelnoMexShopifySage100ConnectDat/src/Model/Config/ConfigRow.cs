/*
 * Holds one row's column values, keyed by column name, with a duplicate count.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;
public sealed class ConfigRow
{
    public required IReadOnlyDictionary<string, object?> Values { get; init; }
    /// <summary>
    /// Defaults to 1 when an initializer leaves it unset.
    /// </summary>
    public int DuplicateCount { get; init; } = 1;
}
