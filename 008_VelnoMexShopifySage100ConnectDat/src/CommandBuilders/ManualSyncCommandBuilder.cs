using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Const;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.ManualSync;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;
using System.Data;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.CommandBuilders;

/// <summary>
///     Builds the SQL text for manual sync runs.
/// </summary>
public static class ManualSyncCommandBuilder
{
    private const string ChangeTracking = "[dbo].[SC_ChangeTracking]";
    private const string SingleSourceMappings = "[dbo].[SC_Config_SingleSourceMappings]";
    private const string OrderStatusQueue = "[dbo].[SC_Queue_OrderStatusUpdates]";
    private const int ErpColumnCount = 10;

    private static readonly int[] UnprocessedStates =
    [
        (int)ConnectivityProcessingState.New,
        (int)ConnectivityProcessingState.Pending,
        (int)ConnectivityProcessingState.InProgress,
        (int)ConnectivityProcessingState.Waiting,
        (int)ConnectivityProcessingState.PostPoned,
        (int)ConnectivityProcessingState.WaitingForParent,
        (int)ConnectivityProcessingState.BulkWaiting,
        (int)ConnectivityProcessingState.BulkPending,
        (int)ConnectivityProcessingState.ProductOperationWaiting,
        (int)ConnectivityProcessingState.ProductOperationPending
    ];

    /// <summary>
    ///     One row per <c>ChangeTracking</c> target. The window bounds are taken across every mapped table of a model,
    ///     so the caller cannot pick a version that is valid for one table but invalid for another.
    /// </summary>
    public static SqlQueryBuilder BuildTargets()
    {
        return new SqlQueryBuilder()
            .Select(
                "ct.[ModelName]",
                "ct.[ProcessingState]",
                "ct.[ProcessingDescription]",
                "ct.[LastChangeTrackingVersion] AS [LastVersion]",
                "ct.[TargetChangeTrackingVersion] AS [TargetVersion]",
                "ct.[TargetChangeTrackingVersion] - ct.[LastChangeTrackingVersion] AS [Backlog]",
                "ct.[LastChangeDetectedAt]",
                "ct.[ModifiedAt]",
                "win.[MinValidVersion]")
            .AppendLine("FROM [dbo].[SC_ChangeTracking] ct")
            .AppendLine("OUTER APPLY (")
            .AppendLine("    SELECT MAX(tracked.[min_valid_version]) AS [MinValidVersion]")
            .AppendLine("      FROM [dbo].[SC_Config_SingleSourceMappings] ssm")
            .AppendLine("     INNER JOIN sys.change_tracking_tables tracked")
            .AppendLine("        ON tracked.[object_id] = OBJECT_ID(ssm.[TableName])")
            .AppendLine("     WHERE ssm.[ModelName] = ct.[ModelName]")
            .AppendLine(") win")
            .AppendLine("ORDER BY ct.[ModelName]");
    }

    /// <summary>
    ///     Moves a model's target version to the current change tracking version and marks it for processing. When
    ///     the backlog is skipped, the last version is moved along with it.
    /// </summary>
    public static SqlQueryBuilder BuildModelRun(string modelName, ManualRunKind kind, string description)
    {
        var queryBuilder = new SqlQueryBuilder();
        queryBuilder.AppendLine($"UPDATE {ChangeTracking}");
        queryBuilder.AppendLine("   SET [TargetChangeTrackingVersion] = ISNULL(CHANGE_TRACKING_CURRENT_VERSION(), 0)");
        if (kind == ManualRunKind.ResetTrackingWindow)
        {
            queryBuilder.AppendLine("     , [LastChangeTrackingVersion] = ISNULL(CHANGE_TRACKING_CURRENT_VERSION(), 0)");
        }

        queryBuilder.AppendLine($"     , [ProcessingState] = {(int)ConnectivityProcessingState.Pending}");
        queryBuilder.AppendLine("     , [ProcessingDescription] = @description");
        queryBuilder.AppendLine("     , [ModifiedAt] = GETDATE()");
        queryBuilder.AppendLine(" WHERE [ModelName] = @modelName");
        if (kind == ManualRunKind.CheckAndTransfer)
        {
            queryBuilder.AppendLine($"   AND [ProcessingState] <> {(int)ConnectivityProcessingState.InProgress}");
        }

        queryBuilder.Parameters.Add("modelName", modelName);
        queryBuilder.Parameters.Add("description", description);

        return queryBuilder;
    }

    /// <summary>
    ///     Returns the full backlog of an order-status projection that is not already queued, counted by the same
    ///     predicate the requeue uses. Empty when the view was never deployed, so the caller reports
    ///     zero instead of erroring on a database that has not been prepared for the model.
    /// </summary>
    public static SqlQueryBuilder BuildOrderStatusBacklog(OrderStatusKind kind)
    {
        var viewName = OrderStatusViews.GetViewName(kind);
        return new SqlQueryBuilder()
            .AppendLine($"IF OBJECT_ID(N'{viewName}', N'V') IS NOT NULL")
            .AppendLine("BEGIN")
            .AppendLine("    SELECT COUNT(*)")
            .AppendLine($"      FROM {viewName} V")
            .AppendLine($"     WHERE NOT EXISTS ({BuildQueuedPredicate(kind)})")
            .AppendLine("END");
    }

    /// <summary>
    ///     Copies every not-yet-queued backlog row into the queue. The statement is computed set-wide and additive:
    ///     a row already in the queue is left untouched, which is what makes a second run a no-op.
    /// </summary>
    public static SqlQueryBuilder BuildOrderStatusRequeue(OrderStatusKind kind)
    {
        var viewName = OrderStatusViews.GetViewName(kind);
        var columns = OrderStatusViews.GetColumns(kind);
        var columnList = string.Join(", ", columns.Select(column => $"[{column}]"));
        var valueList = string.Join(", ", columns.Select(column => $"V.[{column}]"));

        return new SqlQueryBuilder()
            .AppendLine($"INSERT INTO {OrderStatusQueue} ({columnList})")
            .AppendLine($"SELECT {valueList}")
            .AppendLine($"  FROM {viewName} V")
            .AppendLine($" WHERE NOT EXISTS ({BuildQueuedPredicate(kind)})");
    }

    private static string BuildQueuedPredicate(OrderStatusKind kind)
    {
        var positionMatch = OrderStatusViews.HasOrderPosition(kind)
            ? "ISNULL(Q.[OrderPositionId], '') = ISNULL(V.[OrderPositionId], '')"
            : "ISNULL(Q.[OrderPositionId], '') = ''";

        return "SELECT 1\r\n" +
               $"  FROM {OrderStatusQueue} Q\r\n" +
               " WHERE Q.[ShopId] = V.[ShopId]\r\n" +
               "   AND Q.[OrderId] = V.[OrderId]\r\n" +
               "   AND Q.[StatusType] = V.[StatusType]\r\n" +
               $"   AND {positionMatch}";
    }

    public static SqlQueryBuilder BuildShops()
    {
        return new SqlQueryBuilder()
            .Select("[ShopId]", "[Mandant]", "[ApiUrl]", "[Label]")
            .From("[dbo].[SC_Config_Shops]")
            .AppendLine("ORDER BY [ShopId]");
    }

    /// <summary>
    ///     Returns the configured ERP primary key for every model, so the caller can read any model's row count from
    ///     its view in one place instead of duplicating that glue inside every model's command builder.
    /// </summary>
    public static SqlQueryBuilder BuildKeyDefinitions()
    {
        return new SqlQueryBuilder()
            .Select("[ModelName]", "[PrimaryKeyOfficeLine]")
            .From("[dbo].[SC_Config_PrimaryKeyDefinitions]")
            .AppendLine("WHERE [PrimaryKeyOfficeLine] IS NOT NULL AND [PrimaryKeyOfficeLine] <> ''")
            .AppendLine("ORDER BY [ModelName]");
    }

    /// <summary>
    ///     Trims, lowercases and sorts each key column, so the result does not depend on how the target was typed.
    /// </summary>
    public static IReadOnlyList<string> NormaliseKeyColumns(string primaryKeyOfficeLine)
    {
        var segments = primaryKeyOfficeLine.ToLowerInvariant()
            .Split(';', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
            .ToList();

        segments.Sort();
        return segments;
    }

    /// <summary>
    ///     Projects nothing and returns only match/no-match, so a partially typed key cannot read as
    ///     <c>DBNull.Value</c>, and a very large table does not cost more than existence needs.
    /// </summary>
    public static SqlQueryBuilder BuildRecordExists(
        string viewName,
        IReadOnlyList<string> keyColumns,
        IReadOnlyDictionary<string, string> keyValues,
        short shopId)
    {
        var queryBuilder = new SqlQueryBuilder()
            .Select("TOP 1 1")
            .From(viewName)
            .AppendLine("WHERE [ShopId] = @shopId");
        queryBuilder.Parameters.Add("shopId", shopId);
        AppendKeyPredicate(queryBuilder, keyColumns, keyValues);

        return queryBuilder;
    }

    /// <summary>
    ///     Checks whether an unprocessed change request for the same record is already pending, so a retry does not
    ///     insert a second copy.
    /// </summary>
    public static SqlQueryBuilder BuildPendingRequestExists(
        string modelName,
        IReadOnlyList<string> keyColumns,
        IReadOnlyDictionary<string, string> keyValues,
        short shopId)
    {
        var states = string.Join(", ", UnprocessedStates);
        var queryBuilder = new SqlQueryBuilder()
            .Select("TOP 1 1")
            .From("[dbo].[SC_ChangeRequests]")
            .AppendLine("WHERE [ShopId] = @shopId")
            .AppendLine("  AND [ModelName] = @modelName")
            .AppendLine($"  AND [ProcessingState] IN ({states})");
        queryBuilder.Parameters.Add("shopId", shopId);
        queryBuilder.Parameters.Add("modelName", modelName);

        for (var index = 0; index < keyColumns.Count; ++index)
        {
            var parameterName = $"erp{index + 1}";
            queryBuilder.AppendLine($"  AND [Erp{index + 1}] = @{parameterName}");
            queryBuilder.Parameters.Add(parameterName, keyValues.GetValueOrDefault(keyColumns[index]));
        }

        return queryBuilder;
    }

    public static SqlQueryBuilder BuildRecordInsert(
        string modelName,
        IReadOnlyList<string> keyColumns,
        IReadOnlyDictionary<string, string> keyValues,
        short shopId,
        int processingPriority)
    {
        var queryBuilder = new SqlQueryBuilder();
        var erpColumns = string.Join(", ", Enumerable.Range(1, ErpColumnCount).Select(index => $"[Erp{index}]"));
        var erpValues = string.Join(", ",
            Enumerable.Range(1, ErpColumnCount).Select(index => index <= keyColumns.Count ? $"@erp{index}" : "''"));

        queryBuilder.AppendLine("INSERT INTO [dbo].[SC_ChangeRequests] (");
        queryBuilder.AppendLine("    [ShopId], [ModelName], [ErpKeyColumns], [ProcessingPriority],");
        queryBuilder.AppendLine($"    [Source], [ProcessingState], [OperationType], {erpColumns})");
        queryBuilder.AppendLine("VALUES (");
        queryBuilder.AppendLine("    @shopId, @modelName, @erpKeyColumns, @processingPriority,");
        queryBuilder.AppendLine(
            $"    {(int)ChangeRequestSource.PendingOperation}, {(int)ConnectivityProcessingState.New},"
            + $" {(int)CrudOperationType.Create}, {erpValues})");

        queryBuilder.Parameters.Add("shopId", shopId);
        queryBuilder.Parameters.Add("modelName", modelName);
        queryBuilder.Parameters.Add("erpKeyColumns", string.Join(";", keyColumns));
        queryBuilder.Parameters.Add("processingPriority", processingPriority);

        for (var index = 0; index < keyColumns.Count; ++index)
        {
            queryBuilder.Parameters.Add($"erp{index + 1}", keyValues.GetValueOrDefault(keyColumns[index]));
        }

        return queryBuilder;
    }

    public static SqlQueryBuilder BuildViewExists(string viewName)
    {
        var queryBuilder = new SqlQueryBuilder()
            .Select("TOP 1 1")
            .AppendLine("FROM sys.views")
            .AppendLine("WHERE [object_id] = OBJECT_ID(@viewName)");
        queryBuilder.Parameters.Add("viewName", viewName);

        return queryBuilder;
    }

    private static void AppendKeyPredicate(
        SqlQueryBuilder queryBuilder,
        IReadOnlyList<string> keyColumns,
        IReadOnlyDictionary<string, string> keyValues)
    {
        for (var index = 0; index < keyColumns.Count; ++index)
        {
            var column = keyColumns[index];
            var parameterName = $"key{index}";

            queryBuilder.AppendLine($"  AND CAST([{column.Replace("]", "]]")}] AS varchar(900)) = @{parameterName}");
            queryBuilder.Parameters.Add(parameterName, keyValues.GetValueOrDefault(column));
        }
    }

    public static SqlQueryBuilder BuildProcessingState(string modelName)
    {
        var queryBuilder = new SqlQueryBuilder()
            .Select("[ProcessingState]")
            .From(ChangeTracking)
            .AppendLine("WHERE [ModelName] = @modelName");
        queryBuilder.Parameters.Add("modelName", modelName);

        return queryBuilder;
    }
}
