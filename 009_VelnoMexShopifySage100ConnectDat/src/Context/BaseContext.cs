/*
 * Provides protected helpers that let derived data classes run SQL Server queries through Dapper,
 * taking each query either as a raw string with an optional parameter object or as a
 * SqlQueryBuilder read through ToString and GetParameters. Every helper creates its own
 * SqlConnection from the injected context's connection string and disposes it when the call ends,
 * so no connection or transaction is shared between calls. Results come back as an array, a
 * DataTable, one first row, a scalar or an affected-row count.
 */
using Dapper;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Query;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Data.Common;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context
{
    public abstract class BaseContext
    {
        protected BaseContext(IDatabaseContext databaseContext)
        {
            DatabaseContext = databaseContext;
        }

        protected IDatabaseContext DatabaseContext { get; }

        protected async Task<TResult[]> GetResultsAsync<TResult>(string query, object? parameters = null)
        {
            // Dapper opens the closed connection for the duration of the query; await using then
            // disposes it once the results are in hand.
            await using SqlConnection connection = new(DatabaseContext.DatabaseConnection.ConnectionString);

            IEnumerable<TResult> result = await connection.QueryAsync<TResult>(query, parameters);

            // Copying into an array gives the caller a fixed snapshot that does not depend on the
            // disposed connection.
            return result.ToArray();
        }

        protected async Task<TResult[]> GetResultsAsync<TResult>(SqlQueryBuilder sqlQueryBuilder)
        {
            await using SqlConnection connection = new(DatabaseContext.DatabaseConnection.ConnectionString);

            IEnumerable<TResult> result = await connection.QueryAsync<TResult>(sqlQueryBuilder.ToString(), sqlQueryBuilder.GetParameters());

            return result.ToArray();
        }

        protected async Task<DataTable> GetDataTableAsync(SqlQueryBuilder sqlQueryBuilder)
        {
            await using SqlConnection connection = new(DatabaseContext.DatabaseConnection.ConnectionString);

            await using DbDataReader reader = await connection.ExecuteReaderAsync(sqlQueryBuilder.ToString(), sqlQueryBuilder.GetParameters());

            DataTable table = new();
            // Load pulls every row and column from the reader into the table before the reader and
            // the connection are disposed.
            table.Load(reader);

            return table;
        }

        protected async Task<TResult?> GetFirstResultAsync<TResult>(string query, object? parameters = null)
        {
            await using SqlConnection connection = new(DatabaseContext.DatabaseConnection.ConnectionString);

            return await connection.QueryFirstOrDefaultAsync<TResult>(query, parameters);
        }

        /// <summary>
        /// With useTransaction false the query runs without a transaction and commitTransation is
        /// ignored. With it true the connection is opened first, because a transaction needs an
        /// open connection. After the query the predicate decides the outcome: true or no predicate
        /// commits, and false rolls back. For example, r =&gt; r != null rolls back when no row
        /// came back.
        /// </summary>
        protected async Task<TResult?> GetFirstResultAsync<TResult>(SqlQueryBuilder sqlQueryBuilder, bool useTransaction = false, Func<TResult?, bool>? commitTransation = null)
        {
            await using SqlConnection connection = new(DatabaseContext.DatabaseConnection.ConnectionString);

            string query = sqlQueryBuilder.ToString();

            IDbTransaction? transaction = null;

            TResult? result;

            try
            {
                if (useTransaction)
                {
                    await connection.OpenAsync();
                    transaction = await connection.BeginTransactionAsync();
                }
                
                result = await connection.QueryFirstOrDefaultAsync<TResult>(query, sqlQueryBuilder.GetParameters(), transaction);
            }
            catch (Exception)
            {
                // Without a transaction there is nothing to undo, so the exception is rethrown
                // unchanged.
                if(transaction is null)
                {
                    throw;
                }

                transaction.Rollback();

                await connection.CloseAsync();

                throw;
            }

            if (transaction is null)
            {
                return result;
            }

            // A missing predicate gives null here, and ?? true turns that into a commit.
            if (commitTransation?.Invoke(result) ?? true)
            {
                transaction.Commit();
            }
            else
            {
                transaction.Rollback();
            }

            await connection.CloseAsync();

            return result;
        }

        /// <summary>
        /// Maps the first row to a type known only at run time; when no row matches, Dapper returns
        /// null.
        /// </summary>
        protected async Task<object?> GetFirstResultAsync(Type type, SqlQueryBuilder sqlQueryBuilder)
        {
            await using SqlConnection connection = new(DatabaseContext.DatabaseConnection.ConnectionString);

            string query = sqlQueryBuilder.ToString();

            try
            {
                return await connection.QueryFirstOrDefaultAsync(type, query, sqlQueryBuilder.GetParameters());
            }
            catch (Exception)
            {
                await connection.CloseAsync();

                throw;
            }
        }

        /// <summary>
        /// ExecuteScalarAsync converts the first column of the first row to int, so the query must
        /// return a numeric scalar.
        /// </summary>
        protected async Task<int> GetCountAsync(string query, object? parameters = null)
        {
            await using SqlConnection connection = new(DatabaseContext.DatabaseConnection.ConnectionString);

            return await connection.ExecuteScalarAsync<int>(query, parameters);
        }

        protected async Task<int> ExecuteAsync(SqlQueryBuilder queryBuilder)
        {
            await using SqlConnection connection = new(DatabaseContext.DatabaseConnection.ConnectionString);

            return await connection.ExecuteAsync(queryBuilder.ToString(), queryBuilder.GetParameters());
        }

        protected async Task<int> ExecuteProcedureAsync(string procedureName, Dictionary<string, object> parameters, TimeSpan? timeout = null)
        {
            await using SqlConnection connection = new(DatabaseContext.DatabaseConnection.ConnectionString);

            DynamicParameters sqlParams = new();

            // Each dictionary key becomes a parameter name for the stored procedure.
            parameters.ForEach(kvp => sqlParams.Add(kvp.Key, kvp.Value));

            // A null timeout becomes -1, and any value of zero or below is passed as null, so the
            // command keeps its default timeout. For example, 90 seconds passes 90.
            // Convert.ToInt32 rounds fractional seconds, so 0.4 seconds rounds to 0 and also falls
            // back to the default.
            int timeoutValue = Convert.ToInt32(timeout?.TotalSeconds ?? -1);

            return await connection.ExecuteAsync(procedureName, param: sqlParams, commandType: CommandType.StoredProcedure, commandTimeout: timeoutValue <= 0 ? null : timeoutValue);
        }


    }
}
