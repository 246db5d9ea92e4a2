/*
 * Describes a configuration table by name, its ordered column schemas, how rows are identified,
 * and its sort columns.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;
public sealed class ConfigTableSchema
{
    public required string TableName { get; init; }
    public required IReadOnlyList<ConfigColumnSchema> Columns { get; init; }
    public ConfigRowIdentityMode IdentityMode { get; init; }
    /// <summary>
    /// Empty by default rather than null.
    /// </summary>
    public IReadOnlyList<string> SortColumns { get; init; } = [];
}
