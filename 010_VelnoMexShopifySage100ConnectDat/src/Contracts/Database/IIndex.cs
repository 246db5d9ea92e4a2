/*
 * Describes one index: owning table, name, clustered and unique flags, key columns and included
 * columns.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;

public interface IIndex
{
    string TableName { get; }
    string Name { get; }
    bool Clustered { get; }
    bool Unique { get; }
    List<IColumn> IndexColumns { get; }
    List<IColumn> IncludedColumns { get; }
}
