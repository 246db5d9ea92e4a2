/*
 * Table schema: its name, all columns, the primary key columns and the indices.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;

public interface ITable
{
    string Name { get; }
    List<IColumn> Columns { get; }
    List<IColumn> PrimaryKey { get; }
    List<IIndex> Indices { get; }
}
