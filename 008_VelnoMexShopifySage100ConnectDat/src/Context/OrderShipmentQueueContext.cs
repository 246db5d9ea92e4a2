/*
 * Manages a table of pending shipment entries, keyed by the pair of ShopId and OrderShipmentUId.
 * WriteQueueAsync bulk-inserts a batch of entries, GetByShopIdAsync loads the entries for one
 * shop, and DeleteAsync removes a single entry.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.OrderShipment;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context;

public class OrderShipmentQueueContext(IDatabaseContext databaseContext, IPrimaryKeyManager primaryKeyManager, IQueryBuilderFactory queryBuilderFactory)
	: DataContext(databaseContext, primaryKeyManager, queryBuilderFactory), IOrderShipmentQueueContext {

    public async Task WriteQueueAsync(OrderShipmentQueue[] latestChanges) {
        // A null or empty batch returns before any builder is made, so no statement is sent.
        if (latestChanges.IsNullOrEmpty()) {
            return;
        }

        BulkInsertQueryBuilder<OrderShipmentQueue> builder = new(latestChanges, "[", "]");

        builder.InsertAll();

        await ExecuteAsync(builder);
    }

    public async Task<OrderShipmentQueue[]> GetByShopIdAsync(short shopId) {
        SelectQueryBuilder<OrderShipmentQueue> builder = new("[", "]");

        builder.Select(true)
            .Where(x => x.ShopId, "=", shopId);

		OrderShipmentQueue[]? orderShipments
			= await GetResultsAsync<OrderShipmentQueue>(builder);

	    // A null result becomes an empty array.
	    return orderShipments ?? [];
	}

    public async Task DeleteAsync(OrderShipmentQueue orderShipmentQueue, CancellationToken cancellationToken) {
        DeleteQueryBuilder<OrderShipmentQueue> builder = new("[", "]");

        // Matches ShopId and OrderShipmentUId together, so only the one entry of that shop is
        // targeted.
        builder
            .Delete()
            .Where(x => x.ShopId, "=", orderShipmentQueue.ShopId)
            .Where(x => x.OrderShipmentUId, "=", orderShipmentQueue.OrderShipmentUId);

        // Runs in a transaction with a check that exactly one row was removed; zero rows or
        // several rows fail the check.
        await ExecuteWithTransactionAsync(
            builder,
            rows => rows == 1,
            cancellationToken);
    }
}
