/*
 * Describes where lookup values come from: the source table, value and label expressions, tenant
 * and shop scoping, optional active and obsolete columns, a distinct flag, filters and ordering.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;
public sealed class LookupDefinition
{
    public required string TableName { get; init; }
    public required string ValueExpression { get; init; }
    public required string LabelExpression { get; init; }
    public bool IsTenantScoped { get; init; }
    public bool IsShopScoped { get; init; }
    public string? ActiveColumn { get; init; }
    public string? ObsoleteMarkerColumn { get; init; }
    public bool IsDistinct { get; init; }
    /// <summary>
    /// Empty by default, not null.
    /// </summary>
    public IReadOnlyDictionary<string, object?> Filters { get; init; } =
        new Dictionary<string, object?>();
    public required string OrderByExpression { get; init; }
}
