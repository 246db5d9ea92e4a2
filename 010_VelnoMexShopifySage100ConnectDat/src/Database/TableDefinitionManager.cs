/*
 * Loads table schemas from the database through StaticSqlHelper and caches them per instance by
 * table name. A load first reads the column definitions. It then lists the table's indexes and
 * fetches each one, resolving its column names against the loaded columns into Index objects, and
 * wraps everything in a Table. A table with no columns yields null and is not cached, so a missing
 * table is queried again on every call. Column lookups compare lowercased names with
 * NameInvariant.
 */
using System.Collections.Concurrent;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Model;

namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Database;

public class TableDefinitionManager(
    IDatabaseContext context
) : ITableDefinitionManager
{
    /// <summary>
    /// Uses the default ordinal comparer, so "Orders" and "orders" are cached as separate entries,
    /// each loaded with its own queries.
    /// </summary>
    private readonly ConcurrentDictionary<string, ITable> TableCache = new();

    public IDatabaseContext Context { get; private set; } = context;

    public virtual async Task<ITable> GetAsync(
        string tableName)
    {
        var table = await GetInternalAsync(tableName);

        // GetInternalAsync returns null when the table has no columns; here that null becomes an
        // exception.
        if (table == null)
        {
            throw new Exception(
                $"Table {tableName} not found."
            );
        }

        return table;
    }

    /// <summary>
    /// Same lookup as GetAsync but without the throw: a missing table comes back as null despite
    /// the non-nullable return type.
    /// </summary>
    public async Task<ITable> GetTableDefinitionAsync(string tableName)
    {
        return await GetInternalAsync(tableName);
    }

    public async Task<IColumn> GetColumnAsync(
        string tableName,
        string columnName)
    {
        // Lowercased because NameInvariant is compared by plain equality; for example, "ItemCode"
        // is looked up as "itemcode".
        columnName = columnName.ToLowerInvariant();
        var table = await GetAsync(tableName);

        // Gives null when no column matches; the null-forgiving operator only silences the
        // compiler warning.
        return table.Columns.FirstOrDefault(
            x => x.NameInvariant == columnName
        )!;
    }

    public async Task<bool> ColumnExistsAsync(
        string tableName,
        string columnName)
    {
        // GetColumnAsync throws for an unknown table, so this returns false only for a missing
        // column in a table that exists.
        var column = await GetColumnAsync(
            tableName,
            columnName
        );

        return column != null!;
    }

    /// <summary>
    /// Throws through GetAsync when the table is missing, rather than returning an empty list.
    /// </summary>
    public virtual async Task<IEnumerable<IColumn>> GetPrimaryKeyAsync(
        string tableName)
    {
        var table = await GetAsync(tableName);

        return table.PrimaryKey;
    }

    private async Task<IIndex> GetIndexInternalAsync(string tableName,
        string indexName,
        IReadOnlyList<IColumn> columns)
    {
        var result = await StaticSqlHelper.GetIndexAsync(
            Context,
            tableName,
            indexName
        );

        // A null here means an index returned by GetIndexListAsync could not be read by name, and
        // the whole table load fails.
        if (result == null)
        {
            throw new Exception($"Index {indexName} in table {tableName} not found.");
        }

        var resultIndexColumns = new List<IColumn>();
        var resultIncludedColumns = new List<IColumn>();

        foreach (var indexColumn in result.Columns)
        {
            // First throws when an index column is not among the loaded columns; the name is
            // lowercased before it is compared with NameInvariant.
            resultIndexColumns.Add(columns.First(x => x.NameInvariant == indexColumn.ToLowerInvariant()));
        }

        foreach (var includedColumn in result.IncludedColumns)
        {
            resultIncludedColumns.Add(columns.First(x => x.NameInvariant == includedColumn.ToLowerInvariant()));
        }

        return new Model.Index(
            tableName,
            indexName,
            result.Clustered,
            result.Unique,
            resultIndexColumns,
            resultIncludedColumns
        );
    }

    private async Task<IEnumerable<IIndex>> GetIndexListInternalAsync(string tableName, IReadOnlyList<IColumn> columns)
    {

        var indexList = await StaticSqlHelper.GetIndexListAsync(
            Context,
            tableName
        );

        var result = new List<IIndex>();

        // Indexes are fetched one at a time in list order, so a table with three indexes takes
        // four queries: one for the list and one per index.
        foreach (var indexName in indexList)
        {
            result.Add(
                await GetIndexInternalAsync(
                    tableName,
                    indexName,
                    columns
                )
            );
        }

        return result;
    }

    private async Task<ITable?> GetInternalAsync(
        string tableName)
    {
        // A cache hit returns the same ITable instance to every caller.
        if (TableCache.TryGetValue(
                tableName,
                out var result))
        {
            return result;
        }

        // Materialized once, because the columns are both tested with Any and passed to index
        // resolution as a list.
        var columns = (await StaticSqlHelper.GetTableDefinitionAsync(
            databaseContext: Context,
            tableName: tableName
        )).ToList();

        // Indexes are loaded only when columns exist, so a missing table costs a single query.
        var table = columns.Any()
            ? new Table(
                name: tableName,
                columns: columns,
                indices: (await GetIndexListInternalAsync(
                    tableName: tableName,
                    columns: columns
                )).ToList()
            )
            : null;

        result = table;

        // Returning before TryAdd keeps null out of the cache, so the next call for this name
        // queries again.
        if(result == null)
            return result;

        // try to add to cache (thread safe)
        TableCache.TryAdd(
            tableName,
            result
        );

        // If two calls miss the cache at once, both load the table; TryAdd keeps whichever was
        // stored first, and each call returns its own loaded instance.
        return result;
    }
}
