/*
 * Serves as the base for data classes that run SQL Server queries through Dapper, reading the
 * query text and parameters from an IQueryBuilder through GetQueryCommand and GetQueryParameter.
 * Every helper opens and disposes its own SqlConnection, built from the injected context's
 * connection string. Beyond plain reads, it offers a raw-string ExecuteAsync and
 * ExecuteWithTransactionAsync, which commits a write only when a caller's check accepts the
 * affected-row count. DataContext builds on this with a primary-key manager: it resolves a model's
 * key definition, runs a query built from it into a DataTable, and turns each row into an
 * ErpPrimaryKey.
 */
using Dapper;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Query;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Data.Common;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context
{
    public abstract class DataProvider
    {
        protected DataProvider(IDatabaseContext databaseContext, IQueryBuilderFactory queryBuilderFactory)
        {
            DatabaseContext = databaseContext;
            QueryBuilderFactory = queryBuilderFactory;
        }

        protected IDatabaseContext DatabaseContext { get; }
        /// <summary>
        /// The helpers in this class take queries that are already built; the factory is kept for
        /// subclasses, and DataContext uses it to start SQL builders.
        /// </summary>
        protected IQueryBuilderFactory QueryBuilderFactory { get; }

        protected async Task<TResult[]> GetResultsAsync<TResult>(string query, object? parameters = null)
        {
            await using SqlConnection connection = new(DatabaseContext.DatabaseConnection.ConnectionString);

            IEnumerable<TResult> result = await connection.QueryAsync<TResult>(query, parameters);

            return result.ToArray();
        }

        protected async Task<TResult[]> GetResultsAsync<TResult>(IQueryBuilder sqlQueryBuilder)
        {
            await using SqlConnection connection = new(DatabaseContext.DatabaseConnection.ConnectionString);

            // The builder supplies both the command text and its parameter object, so callers
            // never pass SQL and parameters separately.
            IEnumerable<TResult> result = await connection.QueryAsync<TResult>(sqlQueryBuilder.GetQueryCommand(), sqlQueryBuilder.GetQueryParameter());

            return result.ToArray();
        }

        protected async Task<DataTable> GetDataTableAsync(IQueryBuilder sqlQueryBuilder)
        {
            await using SqlConnection connection = new(DatabaseContext.DatabaseConnection.ConnectionString);

            await using DbDataReader reader = await connection.ExecuteReaderAsync(sqlQueryBuilder.GetQueryCommand(), sqlQueryBuilder.GetQueryParameter());

            DataTable table = new();
            // Load reads every row into the table before the reader and the connection are
            // disposed at the end of the method.
            table.Load(reader);

            return table;
        }

        protected async Task<TResult?> GetFirstResultAsync<TResult>(string query, object? parameters = null)
        {
            await using SqlConnection connection = new(DatabaseContext.DatabaseConnection.ConnectionString);

            return await connection.QueryFirstOrDefaultAsync<TResult>(query, parameters);
        }

        /// <summary>
        /// When useTransaction is false, the query runs directly and commitTransaction is ignored.
        /// When it is true, the connection is opened explicitly and a transaction is begun, and the
        /// predicate then sees the mapped result: true or no predicate commits, and false rolls
        /// back. For example, r =&gt; r is not null undoes the work of a query that returned no
        /// row.
        /// </summary>
        protected async Task<TResult?> GetFirstResultAsync<TResult>(IQueryBuilder sqlQueryBuilder, bool useTransaction = false, Func<TResult?, bool>? commitTransaction = null)
        {
            await using SqlConnection connection = new(DatabaseContext.DatabaseConnection.ConnectionString);

            string query = sqlQueryBuilder.GetQueryCommand();

            IDbTransaction? transaction = null;

            TResult? result;

            try
            {
                if (useTransaction)
                {
                    await connection.OpenAsync();
                    transaction = await connection.BeginTransactionAsync();
                }

                result = await connection.QueryFirstOrDefaultAsync<TResult>(query, sqlQueryBuilder.GetQueryParameter(), transaction);
            }
            catch (Exception)
            {
                if (transaction is null)
                {
                    throw;
                }

                // A SqlTransaction whose Connection is null is no longer usable, for example after
                // the server rolled it back. Calling Rollback on it would throw and replace the
                // original exception, which is rethrown below.
                if (transaction.Connection != null)
                {
                    transaction.Rollback();
                }

                await connection.CloseAsync();

                throw;
            }

            if (transaction is null)
            {
                return result;
            }

            // A missing predicate yields null, which ?? true turns into a commit.
            if (commitTransaction?.Invoke(result) ?? true)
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
        /// Maps the first row to a type chosen at run time and returns null when the query yields
        /// no row.
        /// </summary>
        protected async Task<object?> GetFirstResultAsync(Type type, IQueryBuilder sqlQueryBuilder)
        {
            await using SqlConnection connection = new(DatabaseContext.DatabaseConnection.ConnectionString);

            string query = sqlQueryBuilder.GetQueryCommand();

            try
            {
                return await connection.QueryFirstOrDefaultAsync(type, query, sqlQueryBuilder.GetQueryParameter());
            }
            catch (Exception)
            {
                await connection.CloseAsync();

                throw;
            }
        }

        /// <summary>
        /// The first column of the first row is converted to int, so the query must return a
        /// numeric scalar.
        /// </summary>
        protected async Task<int> GetCountAsync(string query, object? parameters = null)
        {
            await using SqlConnection connection = new(DatabaseContext.DatabaseConnection.ConnectionString);

            return await connection.ExecuteScalarAsync<int>(query, parameters);
        }

        /// <summary>
        /// Returns the affected-row count that Dapper reports for the raw command.
        /// </summary>
        protected async Task<int> ExecuteAsync(string query, object? parameters = null)
        {
            await using SqlConnection connection = new(DatabaseContext.DatabaseConnection.ConnectionString);

            return await connection.ExecuteAsync(query, parameters);
        }

        protected async Task<int> ExecuteAsync(IQueryBuilder queryBuilder)
        {
            await using SqlConnection connection = new(DatabaseContext.DatabaseConnection.ConnectionString);

            return await connection.ExecuteAsync(queryBuilder.GetQueryCommand(), queryBuilder.GetQueryParameter());
        }

        /// <summary>
        /// The cancellation token is honoured only while the connection opens, not during the
        /// command itself. The checkAffectedRows callback receives the number of rows touched: true
        /// commits and returns true, and false rolls back and returns false. For example, n =&gt; n
        /// == 1 rolls back an update that hit 3 rows and reports false.
        /// </summary>
        protected async Task<bool> ExecuteWithTransactionAsync(IQueryBuilder queryBuilder, Func<int, bool> checkAffectedRows, CancellationToken cancellationToken)
        {
            await using SqlConnection connection = new(DatabaseContext.DatabaseConnection.ConnectionString);

            await connection.OpenAsync(cancellationToken);

            SqlTransaction transaction = connection.BeginTransaction();

            try
            {
                int result = await connection.ExecuteAsync(queryBuilder.GetQueryCommand(), param: queryBuilder.GetQueryParameter(), transaction: transaction);

                if (checkAffectedRows(result))
                {
                    transaction.Commit();

                    return true;
                }
                else
                {
                    transaction.Rollback();

                    return false;
                }
            }
            catch (Exception)
            {
                // Rollback is skipped once the transaction has lost its connection, so the
                // original exception is what reaches the caller.
                if (transaction.Connection != null)
                {
                    transaction.Rollback();
                }

                throw;
            }
        }

        protected async Task<int> ExecuteProcedureAsync(string procedureName, Dictionary<string, object> parameters, TimeSpan? timeout = null)
        {
            await using SqlConnection connection = new(DatabaseContext.DatabaseConnection.ConnectionString);

            DynamicParameters sqlParams = new();

            // Each dictionary entry becomes a named stored-procedure parameter carrying its value.
            parameters.ForEach(kvp => sqlParams.Add(kvp.Key, kvp.Value));

            // A null timeout or any value at or below zero passes null, so the default command
            // timeout applies. Fractional seconds are rounded by Convert.ToInt32, so 30.2 seconds
            // gives 30.
            int timeoutValue = Convert.ToInt32(timeout?.TotalSeconds ?? -1);

            return await connection.ExecuteAsync(procedureName, param: sqlParams, commandType: CommandType.StoredProcedure, commandTimeout: timeoutValue <= 0 ? null : timeoutValue);
        }
    }

    public abstract class DataContext : DataProvider
    {
        protected DataContext(IDatabaseContext databaseContext, IPrimaryKeyManager primaryKeyManager, IQueryBuilderFactory queryBuilderFactory) : base(databaseContext, queryBuilderFactory)
        {
            PrimaryKeyManager = primaryKeyManager;
        }

        protected IPrimaryKeyManager PrimaryKeyManager { get; }

        /// <summary>
        /// Selects the definition's key columns from tableName, filtered by the given key's
        /// parameters, and lets the overload below resolve the definition and map the rows.
        /// </summary>
        protected async Task<ErpPrimaryKey[]> GetErpPrimaryKeyAsync(PrimaryKey primaryKey, string tableName, string modelName)
        {
            return await GetErpPrimaryKeyAsync(def => QueryBuilderFactory.GetSqlBuilder().Select(def.PrimaryKeyColumnsOfficeLine.ToArray()).From(tableName, true).WhereParameter(primaryKey), modelName);
        }

        /// <summary>
        /// The key definition for modelName is fetched before any SQL runs; if none exists,
        /// InvalidOperationException is thrown and no query is made. The callback receives that
        /// definition, so the query can select exactly the columns that MapRowToPrimaryKey will
        /// read.
        /// </summary>
        protected async Task<ErpPrimaryKey[]> GetErpPrimaryKeyAsync(Func<IPrimaryKeyDefinition, SqlQueryBuilder> queryBuilder, string modelName)
        {
            IPrimaryKeyDefinition? primaryKeyDefinition = await PrimaryKeyManager.GetPrimaryKeyDefinitionAsync(modelName);

            if(primaryKeyDefinition is null)
            {
                throw new InvalidOperationException($"Unable to find PrimaryKeyDefinition for '{modelName}'!");
            }

            DataTable? result = await GetDataTableAsync(queryBuilder(primaryKeyDefinition));

            if (result is null)
            {
                return [];
            }

            return MapRowToPrimaryKey(primaryKeyDefinition, result);
        }

        /// <summary>
        /// Produces one ErpPrimaryKey per row, in table order, each wrapping a dictionary from
        /// every key column named in the definition to that row's value. For example, key columns A
        /// and B with two rows give two keys, each holding A and B. An empty table gives an empty
        /// array. A definition column that is missing from the table makes row[...] throw
        /// ArgumentException, and a column listed twice makes dict.Add throw.
        /// </summary>
        protected ErpPrimaryKey[] MapRowToPrimaryKey(IPrimaryKeyDefinition definition, DataTable table)
        {
            List<ErpPrimaryKey> result = [];

            foreach (DataRow row in table.Rows)
            {
                Dictionary<string, object> dict = [];

                foreach (string priamryKey in definition.PrimaryKeyColumnsOfficeLine)
                {
                    dict.Add(priamryKey, row[priamryKey]);
                }

                result.Add(new(dict));
            }

            return result.ToArray();
        }
    }
}
