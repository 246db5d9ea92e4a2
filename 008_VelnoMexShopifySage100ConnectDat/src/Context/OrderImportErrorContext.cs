/*
 * Keeps one error row per shop and Shopify order ID for failed order imports, deletes it once the
 * order is cleared, and lists the most recently seen errors. Recording and clearing build
 * parameterized SQL with the factory's SQL builder and run it through ExecuteAsync. Listing uses
 * inline SQL with GetResultsAsync and the Table constant.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.CommandBuilders;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Query;
using System.Data.Common;
using System.Threading.Tasks;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context;

/// <summary>
/// <inheritdoc cref="IOrderImportErrorContext" />
/// </summary>
public class OrderImportErrorContext : DataContext, IOrderImportErrorContext
{
    private const string Table = "[dbo].[SC_OrderImportErrors]";

    public OrderImportErrorContext(
        IDatabaseContext databaseContext,
        IPrimaryKeyManager primaryKeyManager,
        IQueryBuilderFactory queryBuilderFactory) : base(databaseContext, primaryKeyManager, queryBuilderFactory)
    {
    }

    public async Task<bool> RecordAsync(OrderImportError orderImportError)
    {
        var builder = this.QueryBuilderFactory.GetSqlBuilder();
        // The builder must supply values for the @ShopId, @ShopifyOrderId, @OrderName, @FailedStep
        // and @Details names used in the statement below.
        foreach (var parameter in OrderImportErrorCommandBuilder.BuildRecordParameters(orderImportError))
        {
            builder.Parameters.Add(parameter.Key, parameter.Value);
        }

        // The statement updates first and inserts only when no row matched. The first failure for
        // an order inserts AttemptCount 1 with both timestamps set. A third failure leaves
        // FirstSeenAt unchanged and raises AttemptCount to 3.
        builder.AppendLine(@"UPDATE [dbo].[SC_OrderImportErrors]
SET [OrderName] = @OrderName
  , [FailedStep] = @FailedStep
  , [Details] = @Details
  , [AttemptCount] = [AttemptCount] + 1
  , [LastSeenAt] = getdate()
WHERE [ShopId] = @ShopId
  AND [ShopifyOrderId] = @ShopifyOrderId;

IF @@ROWCOUNT = 0
    INSERT INTO [dbo].[SC_OrderImportErrors]
        ([ShopId], [ShopifyOrderId], [OrderName], [FailedStep], [Details],
         [AttemptCount], [FirstSeenAt], [LastSeenAt])
    VALUES
        (@ShopId, @ShopifyOrderId, @OrderName, @FailedStep, @Details,
         1, getdate(), getdate());");

        var affected = await this.ExecuteAsync(builder);
        // Either branch normally touches one row, so true means the error was stored.
        return affected > 0;
    }

    public async Task<bool> ClearAsync(short shopId, string shopifyOrderId)
    {
        var builder = this.QueryBuilderFactory.GetSqlBuilder();
        builder.Parameters.Add("ShopId", shopId);
        builder.Parameters.Add("ShopifyOrderId", shopifyOrderId);
        builder.AppendLine(@"DELETE FROM [dbo].[SC_OrderImportErrors]
WHERE [ShopId] = @ShopId
  AND [ShopifyOrderId] = @ShopifyOrderId;");

        var affected = await this.ExecuteAsync(builder);
        // False means no error row existed for that shop and order.
        return affected > 0;
    }

    public async Task<OrderImportError[]> GetRecentAsync(int limit)
    {
        // TOP takes @limit as a parameter, so a limit of 0 returns no rows; NOLOCK allows
        // uncommitted reads.
        var sql = $"SELECT TOP (@limit) * FROM {Table} WITH(NOLOCK) ORDER BY [LastSeenAt] DESC";
        var results = await this.GetResultsAsync<OrderImportError>(sql, new { limit });

        return results ?? Array.Empty<OrderImportError>();
    }
}
