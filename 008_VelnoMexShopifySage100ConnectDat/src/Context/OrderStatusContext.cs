/*
 * Pulls ERP document rows whose source tables changed within a SQL Server change tracking version
 * window, with one query per event kind: deliveries, full and partial cancellations, returns and
 * credits. Each public method picks a view type for the select builder, appends a CHANGETABLE join
 * on the matching source table and its key columns, and maps the rows to OrderStatusQueue. All
 * five share BuildChangeTableJoin, so the window rules are the same for every event kind.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Query;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.OrderStatus;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context;

/// <summary>
/// <inheritdoc cref="IOrderStatusContext" />
/// </summary>
public class OrderStatusContext : DataContext, IOrderStatusContext
{
    public OrderStatusContext(
        IDatabaseContext databaseContext,
        IPrimaryKeyManager primaryKeyManager,
        IQueryBuilderFactory queryBuilderFactory) : base(databaseContext, primaryKeyManager, queryBuilderFactory)
    {
    }

    public Task<OrderStatusQueue[]> GetDeliveryChangesAsync(
        long currentChangeTrackingVersion,
        long latestChangeTrackingVersion)
    {
        var queryBuilder = this.QueryBuilderFactory.GetSelectBuilder<FulfillmentView>("[", "]");
        // Deliveries, partial cancellations and returns all watch the position table keyed by
        // VorPosID and Mandant.
        queryBuilder.Select(true)
            .AppendLine(BuildChangeTableJoin(queryBuilder, "[dbo].[KHKVKVorgaengePositionen]", ["VorPosID", "Mandant"], currentChangeTrackingVersion, latestChangeTrackingVersion));

        return this.GetResultsAsync<OrderStatusQueue>(queryBuilder);
    }

    public Task<OrderStatusQueue[]> GetCancellationChangesAsync(
        long currentChangeTrackingVersion,
        long latestChangeTrackingVersion)
    {
        var queryBuilder = this.QueryBuilderFactory.GetSelectBuilder<OrderCancellationView>("[", "]");
        // Full cancellations watch the document header table instead, keyed by VorID and Mandant.
        queryBuilder.Select(true)
            .AppendLine(BuildChangeTableJoin(queryBuilder, "[dbo].[KHKVKVorgaenge]", ["VorID", "Mandant"], currentChangeTrackingVersion, latestChangeTrackingVersion));

        return this.GetResultsAsync<OrderStatusQueue>(queryBuilder);
    }

    public Task<OrderStatusQueue[]> GetPartialCancellationChangesAsync(
        long currentChangeTrackingVersion,
        long latestChangeTrackingVersion)
    {
        var queryBuilder = this.QueryBuilderFactory.GetSelectBuilder<OrderPartialCancellationView>("[", "]");
        queryBuilder.Select(true)
            .AppendLine(BuildChangeTableJoin(queryBuilder, "[dbo].[KHKVKVorgaengePositionen]", ["VorPosID", "Mandant"], currentChangeTrackingVersion, latestChangeTrackingVersion));

        return this.GetResultsAsync<OrderStatusQueue>(queryBuilder);
    }

    public Task<OrderStatusQueue[]> GetReturnChangesAsync(
        long currentChangeTrackingVersion,
        long latestChangeTrackingVersion)
    {
        var queryBuilder = this.QueryBuilderFactory.GetSelectBuilder<OrderReturnView>("[", "]");
        queryBuilder.Select(true)
            .AppendLine(BuildChangeTableJoin(queryBuilder, "[dbo].[KHKVKVorgaengePositionen]", ["VorPosID", "Mandant"], currentChangeTrackingVersion, latestChangeTrackingVersion));

        return this.GetResultsAsync<OrderStatusQueue>(queryBuilder);
    }

    public Task<OrderStatusQueue[]> GetCreditChangesAsync(
        long currentChangeTrackingVersion,
        long latestChangeTrackingVersion)
    {
        var queryBuilder = this.QueryBuilderFactory.GetSelectBuilder<OrderCreditView>("[", "]");
        // Credits watch a different position table, keyed by BelPosID and Mandant.
        queryBuilder.Select(true)
            .AppendLine(BuildChangeTableJoin(queryBuilder, "[dbo].[KHKVKBelegePositionen]", ["BelPosID", "Mandant"], currentChangeTrackingVersion, latestChangeTrackingVersion));

        return this.GetResultsAsync<OrderStatusQueue>(queryBuilder);
    }

    /// <summary>
    /// Builds the join that keeps only the view rows whose keys appear in the change table within
    /// the version window.
    /// </summary>
    private static string BuildChangeTableJoin<TView>(
        SelectQueryBuilder<TView> queryBuilder,
        string sourceTable,
        string[] keyColumns,
        long currentChangeTrackingVersion,
        long latestChangeTrackingVersion)
    {
        // The parameter named LastSyncVersion takes latestChangeTrackingVersion, and
        // TargetSyncVersion takes currentChangeTrackingVersion. The text that AddParameter returns
        // is what goes into the SQL.
        var lastSyncVersionParameter = queryBuilder.AddParameter("LastSyncVersion", latestChangeTrackingVersion);
        var targetSyncVersionParameter = queryBuilder.AddParameter("TargetSyncVersion", currentChangeTrackingVersion);
        // For VorPosID and Mandant this yields CT.[VorPosID] = [T].[VorPosID], then AND
        // CT.[Mandant] = [T].[Mandant] on the next line, where T is the builder's TableName.
        var keyPredicates = string.Join("\n\t\tAND ", keyColumns.Select(c => $"CT.[{c}] = [{queryBuilder.TableName}].[{c}]"));

        // CHANGETABLE CHANGES returns rows changed after the LastSyncVersion value, and the extra
        // condition caps them at TargetSyncVersion. With 100 and 120, rows at versions 101 through
        // 120 match, and a change at 121 falls outside this window.
        return $@"INNER JOIN CHANGETABLE(CHANGES {sourceTable}, {lastSyncVersionParameter}) AS CT
	ON {keyPredicates}
	AND CT.SYS_CHANGE_VERSION <= {targetSyncVersionParameter}";
    }
}
