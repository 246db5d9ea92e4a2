/*
 * Init-only mapping from one model property to one table column, with an extra OfficeLine
 * primary-key value kept as a string.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;

public interface ISingleSourceMapping
{
    string ModelName { get; init; }
    string PropertyName { get; init; }
    string TableName { get; init; }
    string ColumnName { get; init; }
    string AdditionalPrimaryKeyOfficeLine { get; init; }
}
