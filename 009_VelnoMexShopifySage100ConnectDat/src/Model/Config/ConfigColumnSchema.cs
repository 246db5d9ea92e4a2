/*
 * Describes one column of a configuration table by name and kind, with flags for identity,
 * editing, nullability and concurrency checks.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;
public sealed class ConfigColumnSchema
{
    public required string ColumnName { get; init; }
    public required ConfigColumnKind Kind { get; init; }
    public bool IsIdentityPart { get; init; }
    public bool IsEditable { get; init; }
    public bool IsNullable { get; init; }
    public bool IsConcurrencyToken { get; init; }
}
