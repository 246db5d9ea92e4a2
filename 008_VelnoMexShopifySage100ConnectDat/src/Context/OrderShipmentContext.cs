/*
 * Reads shipment log rows that changed between two SQL Server change tracking versions and shapes
 * them into shipment queue entries. GetLatestChangesAsync joins the change set of
 * LBVLogVersanddaten with the matching KHKVKBelege document and its KHKVKBelegePositionen rows. It
 * takes the Shopify ids from the USER_ columns and the tracking code and carrier from the log.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.OrderShipment;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context;

public class OrderShipmentContext(IDatabaseContext databaseContext, IPrimaryKeyManager primaryKeyManager, IQueryBuilderFactory queryBuilderFactory)
	: DataContext(databaseContext, primaryKeyManager, queryBuilderFactory), IOrderShipmentContext {

	public async Task<OrderShipmentQueue[]> GetLatestChangesAsync(long currentChangeTrackingVersion, long latestChangeTrackingVersion) {
		SelectQueryBuilder<OrderShipmentEntity> builder = new("[", "]");

		// The change set is joined on AutoID and bounded on both sides. CHANGES returns rows
		// changed after latestChangeTrackingVersion, and the SYS_CHANGE_VERSION filter keeps those
		// up to and including currentChangeTrackingVersion. The document and position joins also
		// match on Mandant and read with NOLOCK, so uncommitted rows can be seen. A shipment
		// yields one row for each document position. ShipmentTime takes the date column cast to
		// midnight and adds the time column cast to DATETIME.
		builder
			.Select([
				$"Bel.USER_ShopifyFulfillmentId AS {nameof(OrderShipmentEntity.FulfillmentId)}",
				$"Bel.USER_ShopifyOrderId AS {nameof(OrderShipmentEntity.OrderId)}",
				$"Bel.USER_ShopifyShopId AS {nameof(OrderShipmentEntity.ShopId)}",
				$"""
				CAST(CAST([LBVLogVersanddaten].[Versanddatum] AS DATE) AS DATETIME) 
							+ CAST(CAST([LBVLogVersanddaten].[Versanduhrzeit] AS TIME) AS DATETIME) AS {nameof(OrderShipmentEntity.ShipmentTime)}
				""",
				$"[LBVLogVersanddaten].PaketID AS {nameof(OrderShipmentEntity.TrackingCode)}",
				$"[LBVLogVersanddaten].Frachtfuehrer AS {nameof(OrderShipmentEntity.DispatchTypeLabel)}",
				$"Pos.Menge AS {nameof(OrderShipmentEntity.Quantity)}",
				$"Pos.USER_ShopifyOrderPosId AS {nameof(OrderShipmentEntity.OrderPositionId)}"])

			.AppendLine($"""
			INNER JOIN CHANGETABLE(CHANGES {"[dbo].[LBVLogVersanddaten]"}, {builder.AddParameter("LastSyncVersion", latestChangeTrackingVersion)}) AS CT
			""")
			.AppendLine($"""
			ON CT.AutoID = {builder.TableName}.AutoID
			""")
			.AppendLine($"""
			AND CT.SYS_CHANGE_VERSION <= {builder.AddParameter("TargetSyncVersion", currentChangeTrackingVersion)}
			""")

			.AppendLine("""
			INNER JOIN KHKVKBelege Bel (NOLOCK)
			""")
			.AppendLine("""
			ON Bel.BelId = LBVLogVersanddaten.BelId
			""")
			.AppendLine("""
			AND Bel.Mandant = LBVLogVersanddaten.Mandant
			""")
			.AppendLine("""
			INNER JOIN KHKVKBelegePositionen Pos (NOLOCK)
			""")
			.AppendLine("""
			ON Pos.BelID = Bel.BelID
			""")
			.AppendLine("""
			AND Pos.Mandant = Bel.Mandant
			""");

		OrderShipmentQueue[]? orderShipments
			= await GetResultsAsync<OrderShipmentQueue>(builder);

		// Unlike the queue reader, a null result is returned unchanged rather than replaced by an
		// empty array.
		return orderShipments;
	}
}
