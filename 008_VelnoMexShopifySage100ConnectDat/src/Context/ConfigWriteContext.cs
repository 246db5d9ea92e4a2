/*
 * Provides the shared write path for configuration contexts: each command runs on a fresh
 * connection in its own transaction, and the number of affected rows decides whether it is
 * committed. Exactly one row commits as Success; any other count is rolled back and reported as
 * NotFound or Ambiguous. SQL errors are returned as a SqlError result rather than thrown.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context
{
    using Dapper;
    using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
    using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;
    using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
    using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Query;
    using Microsoft.Data.SqlClient;
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    public abstract class ConfigWriteContext
        : DataProvider
    {
        protected ConfigWriteContext(
            IDatabaseContext databaseContext,
            IQueryBuilderFactory queryBuilderFactory)
            : base(databaseContext, queryBuilderFactory)
        {
        }

        protected async Task<ConfigWriteResult> ExecuteSingleRowAsync(
            IQueryBuilder queryBuilder,
            CancellationToken cancellationToken)
        {
            await using var connection = new SqlConnection(this.DatabaseContext.DatabaseConnection.ConnectionString);
            await connection.OpenAsync(cancellationToken);

            await using var transaction = (SqlTransaction)await connection.BeginTransactionAsync(cancellationToken);

            try
            {
                var affected = await connection.ExecuteAsync(new CommandDefinition(
                    queryBuilder.GetQueryCommand(),
                    queryBuilder.GetQueryParameter(),
                    transaction,
                    cancellationToken: cancellationToken));

                ConfigWriteResult result;
                if (affected == 1)
                {
                    await transaction.CommitAsync(cancellationToken);
                    result = ConfigWriteResult.Success();
                }
                else
                {
                    await transaction.RollbackAsync(cancellationToken);
                    // Zero rows gives NotFound. Any other count, such as 3 from a filter that
                    // matched three rows, gives Ambiguous(3) with none of the changes kept.
                    result = affected == 0 ? ConfigWriteResult.NotFound() : ConfigWriteResult.Ambiguous(affected);
                }

                return result;
            }
            catch (SqlException ex)
            {
                // Only SqlException is converted, keeping its error number and message. Other
                // exceptions propagate, and the await using disposes the uncommitted transaction.
                if (transaction.Connection != null)
                {
                    await transaction.RollbackAsync(cancellationToken);
                }

                return ConfigWriteResult.SqlError(ex.Number, ex.Message);
            }
        }
    }
}
