using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;

namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;

/// <summary>
/// Contract for reading table schemas through a database context: whole tables, single columns,
/// column existence and primary keys. In TableDefinitionManager, GetAsync throws for a missing
/// table but GetTableDefinitionAsync does not.
/// </summary>
public interface ITableDefinitionManager
{
    IDatabaseContext Context { get; }
    Task<ITable> GetAsync(string tableName);
    Task<ITable> GetTableDefinitionAsync(string tableName);
    Task<IColumn> GetColumnAsync(string tableName, string columnName);
    Task<bool> ColumnExistsAsync(string tableName, string columnName);
    Task<IEnumerable<IColumn>> GetPrimaryKeyAsync(string tableName);
}
