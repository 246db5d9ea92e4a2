/*
 * Replaces one shop's staged variant rows by first deleting them in a transaction on its own SQL
 * connection. It then streams the lines into the stage table in that same transaction with
 * SqlBulkCopy in batches of up to 5000 rows. One DataTable is reused as the batch buffer. Its
 * columns are mapped only where the stage table has a column of the same name, looked up from
 * sys.columns before any row is written. ReplaceAsync returns how many rows were actually sent.
 */
using System.Data;
using Dapper;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;
using VelnoMex.Shopify.Sage100Connect.KeyImport.Sdk.Contracts.Data;
using VelnoMex.Shopify.Sage100Connect.KeyImport.Sdk.Models;
using Microsoft.Data.SqlClient;

namespace VelnoMex.Shopify.Sage100Connect.KeyImport.Sdk.Data;

/// <summary>Bulk-loads Shopify variant lines into SC_KeyImportStage.</summary>
public class KeyImportStageContext(IDatabaseContext databaseContext, IQueryBuilderFactory queryBuilderFactory) : DataProvider(databaseContext, queryBuilderFactory), IKeyImportStageContext
{
    /// <summary>
    /// Serves both as SqlBulkCopy's batch size and as the row count at which the buffer is flushed,
    /// so at most 5000 rows sit in memory at once.
    /// </summary>
    private const int BatchSize = 5000;
    private const string StageTable = "[dbo].[SC_KeyImportStage]";

    public async Task<int> ReplaceAsync(short shopId, IAsyncEnumerable<ShopVariantLine> lines, CancellationToken cancellationToken)
    {
        // IDatabaseContext only exposes a DbConnection, so open a SQL connection for the provider-typed SqlBulkCopy.
        await using var connection = new SqlConnection(DatabaseContext.DatabaseConnection.ConnectionString);
        await connection.OpenAsync(cancellationToken);
        using var transaction = connection.BeginTransaction();

        // The delete finishes before any row is written, so this shop's earlier staged rows never
        // mix with the new ones.
        await connection.ExecuteAsync(new CommandDefinition(
            $"DELETE FROM {StageTable} WHERE [ShopId] = @ShopId;",
            new { ShopId = shopId },
            transaction,
            cancellationToken: cancellationToken));

        using var bulkCopy = new SqlBulkCopy(connection, SqlBulkCopyOptions.Default, transaction) { DestinationTableName = StageTable, BatchSize = BatchSize };

        var batch = CreateBatchTable();
        // Mapping must be set before the first write; batch columns the stage table lacks stay
        // unmapped and their values are not sent.
        await MapColumnsAsync(bulkCopy, batch);

        var written = 0;
        await foreach (var line in lines.WithCancellation(cancellationToken))
        {
            // Lines without a variant id or product id are skipped and not counted, so the result
            // can be lower than the number of lines streamed.
            if (string.IsNullOrWhiteSpace(line.Id) || string.IsNullOrWhiteSpace(line.Product?.Id))
                continue;

            AddRow(batch, shopId, line);
            // For example, the 5000th accepted row triggers a write and adds 5000 to written.
            // Clear then empties the rows but keeps the columns, so the mappings stay valid.
            if (batch.Rows.Count >= BatchSize)
            {
                await bulkCopy.WriteToServerAsync(batch, cancellationToken);
                written += batch.Rows.Count;
                batch.Clear();
            }
        }

        // Flushes the remainder: 12345 accepted rows give two full writes and 2345 here, returning
        // 12345. With no accepted lines nothing is written and 0 is returned.
        if (batch.Rows.Count > 0)
        {
            await bulkCopy.WriteToServerAsync(batch, cancellationToken);
            written += batch.Rows.Count;
        }

        await transaction.CommitAsync(cancellationToken);
        return written;
    }

    private static DataTable CreateBatchTable()
    {
        var table = new DataTable();
        // Rows.Add in AddRow is positional, so this column order must match the order of its
        // values.
        table.Columns.Add("ShopId", typeof(short));
        table.Columns.Add("VariantId", typeof(string));
        table.Columns.Add("ProductId", typeof(string));
        table.Columns.Add("InventoryItemId", typeof(string));
        table.Columns.Add("Sku", typeof(string));
        table.Columns.Add("Option1Name", typeof(string));
        table.Columns.Add("Option1Value", typeof(string));
        table.Columns.Add("Option2Name", typeof(string));
        table.Columns.Add("Option2Value", typeof(string));
        table.Columns.Add("Option3Name", typeof(string));
        table.Columns.Add("Option3Value", typeof(string));
        table.Columns.Add("OptionCount", typeof(int));
        return table;
    }

    /// <summary>Maps only the batch columns that exist in the destination table.</summary>
    private async Task MapColumnsAsync(SqlBulkCopy bulkCopy, DataTable batch)
    {
        var destinationColumns = await GetDestinationColumnNamesAsync();
        foreach (DataColumn column in batch.Columns)
        {
            if (destinationColumns.Contains(column.ColumnName))
                bulkCopy.ColumnMappings.Add(column.ColumnName, column.ColumnName);
        }
    }

    /// <summary>Looks up the stage table's columns in sys.columns.</summary>
    private async Task<HashSet<string>> GetDestinationColumnNamesAsync()
    {
        var query = QueryBuilderFactory.GetSqlBuilder();
        query.AppendLine(
        """
        SELECT [name]
        FROM sys.columns WITH(NOLOCK)
        WHERE [object_id] = OBJECT_ID(N'[dbo].[SC_KeyImportStage]');
        """);
        var columns = await GetResultsAsync<string>(query);
        // Matching ignores case, so mapping works whatever casing the table uses. A null result
        // yields an empty set, which leaves every column unmapped.
        return new HashSet<string>(columns ?? [], StringComparer.OrdinalIgnoreCase);
    }

    private static void AddRow(DataTable batch, short shopId, ShopVariantLine line)
    {
        // A null SelectedOptions becomes empty, giving OptionCount 0 and null option columns.
        // OptionCount is the full length, while options past the third are not stored.
        var options = line.SelectedOptions ?? [];
        batch.Rows.Add(
            shopId,
            line.Id,
            line.Product?.Id,
            (object?)line.InventoryItem?.Id ?? DBNull.Value,
            (object?)line.Sku ?? DBNull.Value,
            (object?)OptionAt(options, 0)?.Name ?? DBNull.Value,
            (object?)OptionAt(options, 0)?.Value ?? DBNull.Value,
            (object?)OptionAt(options, 1)?.Name ?? DBNull.Value,
            (object?)OptionAt(options, 1)?.Value ?? DBNull.Value,
            (object?)OptionAt(options, 2)?.Name ?? DBNull.Value,
            (object?)OptionAt(options, 2)?.Value ?? DBNull.Value,
            options.Length);
    }

    /// <summary>Returns the option at the given index, or null when the variant does not have one.</summary>
    private static ShopSelectedOption? OptionAt(ShopSelectedOption[] options, int index)
        => options.Length > index ? options[index] : null;
}
