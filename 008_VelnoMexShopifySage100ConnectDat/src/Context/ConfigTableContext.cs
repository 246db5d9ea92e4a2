/*
 * Reads, writes and deduplicates rows of configuration tables described at run time by a schema,
 * with SQL for each operation coming from the static command builder. Reads go through the base
 * data-table query and are mapped row by row. Insert, update and delete hand their commands to the
 * inherited single-row write, which commits only when exactly one row changes. Duplicate cleanup
 * opens its own connection and transaction, counts the rows matching the identity values, then
 * runs the cleanup command in that same transaction.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context
{
    using Dapper;
    using VelnoMex.Shopify.Sage100Connect.Data.Context.CommandBuilders;
    using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
    using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;
    using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
    using Microsoft.Data.SqlClient;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Threading;
    using System.Threading.Tasks;

    public sealed class ConfigTableContext
        : ConfigWriteContext
        , IConfigTableContext
    {
        public ConfigTableContext(
            IDatabaseContext databaseContext,
            IQueryBuilderFactory queryBuilderFactory)
            : base(databaseContext, queryBuilderFactory)
        {
        }

        public async Task<IReadOnlyList<ConfigRow>> GetRowsAsync(
            ConfigTableSchema schema,
            CancellationToken cancellationToken)
        {
            var query = ConfigTableCommandBuilder.BuildSelect(schema);
            // A null table is returned to callers as an empty list rather than null.
            var dataTable = await this.GetDataTableAsync(query);
            if (dataTable is null)
            {
                return Array.Empty<ConfigRow>();
            }

            var rows = new List<ConfigRow>(dataTable.Rows.Count);
            foreach (DataRow row in dataTable.Rows)
            {
                rows.Add(MapRow(dataTable, row));
            }

            return rows;
        }

        public async Task<ConfigWriteResult> InsertAsync(
            ConfigTableSchema schema,
            IReadOnlyDictionary<string, object> values,
            CancellationToken cancellationToken)
        {
            var query = ConfigTableCommandBuilder.BuildInsert(schema, values);
            return await this.ExecuteSingleRowAsync(query, cancellationToken);
        }

        /// <summary>
        /// The command built from both dictionaries must touch exactly one row to commit. Zero rows
        /// gives NotFound, and two rows are rolled back and reported as Ambiguous(2).
        /// </summary>
        public async Task<ConfigWriteResult> UpdateAsync(
            ConfigTableSchema schema,
            IReadOnlyDictionary<string, object> expectedValues,
            IReadOnlyDictionary<string, object> newValues,
            CancellationToken cancellationToken)
        {
            var query = ConfigTableCommandBuilder.BuildUpdate(schema, expectedValues, newValues);
            return await this.ExecuteSingleRowAsync(query, cancellationToken);
        }

        /// <summary>
        /// As with update, the delete commits only when exactly one row is affected.
        /// </summary>
        public async Task<ConfigWriteResult> DeleteAsync(
            ConfigTableSchema schema,
            IReadOnlyDictionary<string, object> expectedValues,
            CancellationToken cancellationToken)
        {
            var query = ConfigTableCommandBuilder.BuildDelete(schema, expectedValues);
            return await this.ExecuteSingleRowAsync(query, cancellationToken);
        }

        public async Task<int> CleanupDuplicatesAsync(
            ConfigTableSchema schema,
            IReadOnlyDictionary<string, object> identityValues,
            CancellationToken cancellationToken)
        {
            await using var connection = new SqlConnection(this.DatabaseContext.DatabaseConnection.ConnectionString);
            await connection.OpenAsync(cancellationToken);

            await using var transaction = (SqlTransaction)await connection.BeginTransactionAsync(cancellationToken);

            try
            {
                var countQuery = ConfigTableCommandBuilder.BuildCount(schema, identityValues);
                var count = await connection.ExecuteScalarAsync<int>(new CommandDefinition(
                    countQuery.GetQueryCommand(),
                    countQuery.GetQueryParameter(),
                    transaction,
                    cancellationToken: cancellationToken));

                // With zero or one matching row there is nothing to clean up, so the transaction,
                // which has written nothing, is rolled back and 0 is returned.
                if (count <= 1)
                {
                    await transaction.RollbackAsync(cancellationToken);
                    return 0;
                }

                // The builder receives one less than the count; for four matching rows it gets 3.
                var cleanupQuery = ConfigTableCommandBuilder.BuildCleanupDuplicates(schema, identityValues, count - 1);
                var affected = await connection.ExecuteAsync(new CommandDefinition(
                    cleanupQuery.GetQueryCommand(),
                    cleanupQuery.GetQueryParameter(),
                    transaction,
                    cancellationToken: cancellationToken));

                // The count and the cleanup share one transaction, so the cleanup is committed as
                // a whole and its affected row count is returned.
                await transaction.CommitAsync(cancellationToken);
                return affected;
            }
            catch
            {
                // Any failure rolls back and is rethrown, unlike the single-row write, which turns
                // SQL errors into results.
                if (transaction.Connection != null)
                {
                    await transaction.RollbackAsync(cancellationToken);
                }

                throw;
            }
        }

        /// <summary>
        /// Turns one data row into a ConfigRow. DBNull becomes null, and the builder's
        /// duplicate-count column goes into DuplicateCount instead of the values dictionary, which
        /// stays at 1 when the query returns no such column.
        /// </summary>
        private static ConfigRow MapRow(DataTable dataTable, DataRow row)
        {
            var duplicateCount = 1;
            // Keys ignore case, so a column can be looked up as "name" or "NAME".
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

            foreach (DataColumn column in dataTable.Columns)
            {
                var value = row[column] is DBNull ? null : row[column];

                if (column.ColumnName == ConfigTableCommandBuilder.DuplicateCountColumnName)
                {
                    // Convert.ToInt32 turns a null count into 0.
                    duplicateCount = Convert.ToInt32(value);
                    continue;
                }

                values[column.ColumnName] = value;
            }

            return new ConfigRow
            {
                Values = values,
                DuplicateCount = duplicateCount
            };
        }
    }
}
