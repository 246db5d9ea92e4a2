/*
 * Keeps an outbound queue of order status changes for each shop. Batches of rows are bulk-inserted
 * and a shop's rows are read back. Each row, identified by ShopId together with OrderStatusUId, is
 * then either deleted once delivered or has its attempt counter raised. Inserts and reads run
 * plainly, while delete and attempt recording go through ExecuteWithTransactionAsync with an
 * exactly-one-row check, so each of those calls is meant to touch a single queue row.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.OrderStatus;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context;

/// <summary>
/// Database context for the <c>SC_Queue_OrderStatusUpdates</c> outbound queue. Writes queue rows,
/// reads a shop's rows, deletes delivered rows and records delivery attempts.
/// </summary>
public class OrderStatusQueueContext : DataContext, IOrderStatusQueueContext
{
	public OrderStatusQueueContext(
		IDatabaseContext databaseContext,
		IPrimaryKeyManager primaryKeyManager,
		IQueryBuilderFactory queryBuilderFactory)
		: base(databaseContext, primaryKeyManager, queryBuilderFactory)
	{
	}

	public async Task WriteQueueAsync(OrderStatusQueue[] latestChanges)
	{
		// Returns before any statement is built when IsNullOrEmpty reports that there is nothing
		// to write.
		if (latestChanges.IsNullOrEmpty()) return;

		// The bracket pair tells the builder how to quote identifiers, in the style SQL Server
		// uses.
		BulkInsertQueryBuilder<OrderStatusQueue> bulkQueryBuilder =
			this.QueryBuilderFactory.GetBulkInsertBuilder(latestChanges, "[", "]");

		bulkQueryBuilder.InsertAll();
		await this.ExecuteAsync(bulkQueryBuilder);
	}

	public async Task<OrderStatusQueue[]> GetByShopIdAsync(short shopId)
	{
		SelectQueryBuilder<OrderStatusQueue> queryBuilder = this.QueryBuilderFactory.GetSelectBuilder<OrderStatusQueue>("[", "]");

		queryBuilder
			.Select(true)
			.Where(x => x.ShopId, "=", shopId);

		OrderStatusQueue[] results = await this.GetResultsAsync<OrderStatusQueue>(queryBuilder);

		// A null result becomes an empty array, so callers can iterate without a null check.
		return results ?? [];
	}

	public async Task DeleteAsync(OrderStatusQueue orderStatusQueue, CancellationToken cancellationToken)
	{
		DeleteQueryBuilder<OrderStatusQueue> queryBuilder = this.QueryBuilderFactory.GetDeleteBuilder<OrderStatusQueue>("[", "]");

		queryBuilder
			.Delete()
			.Where(x => x.ShopId, "=", orderStatusQueue.ShopId)
			.Where(x => x.OrderStatusUId, "=", orderStatusQueue.OrderStatusUId);

		await this.ExecuteWithTransactionAsync(queryBuilder, rows => rows == 1, cancellationToken);
	}

	public async Task RecordAttemptAsync(OrderStatusQueue orderStatusQueue, CancellationToken cancellationToken)
	{
		SqlQueryBuilder queryBuilder = this.QueryBuilderFactory.GetSqlBuilder();

		queryBuilder.Parameters.Add("AttemptShopId", orderStatusQueue.ShopId);
		queryBuilder.Parameters.Add("AttemptUId", orderStatusQueue.OrderStatusUId);
		// DateTime.Now is the local clock of the running process, not UTC.
		queryBuilder.Parameters.Add("AttemptedAt", System.DateTime.Now);

		queryBuilder
			.AppendLine("UPDATE [dbo].[SC_Queue_OrderStatusUpdates]")
			.AppendLine("   SET [Attempts] = [Attempts] + 1, [LastAttemptAt] = @AttemptedAt")
			.AppendLine(" WHERE [ShopId] = @AttemptShopId AND [OrderStatusUId] = @AttemptUId");

		await this.ExecuteWithTransactionAsync(queryBuilder, rows => rows == 1, cancellationToken);
	}
}
