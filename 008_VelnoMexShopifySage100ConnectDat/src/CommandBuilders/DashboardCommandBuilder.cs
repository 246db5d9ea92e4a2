using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.CommandBuilders;

/// <summary>
/// Read-only command builders for the operational dashboard.
/// </summary>
public static class DashboardCommandBuilder
{
    private const string PrimaryKeyTablePattern = "SC[_]PrimaryKeys[_]%";

    /// <summary>
    /// Aggregates the sync queue by model, state and operation type. One row per distinct
    /// combination, so the dashboard never pulls back the queue itself.
    /// </summary>
    public static SqlQueryBuilder BuildChangeRequestSummary()
    {
        return new SqlQueryBuilder(null)
            .Select(
                "[ModelName]",
                "[ProcessingState]",
                "[OperationType]",
                "COUNT(*) AS [Count]",
                "MIN([CreatedAt]) AS [OldestCreatedAt]")
            .From("[dbo].[SC_ChangeRequests]", true)
            .AppendLine("GROUP BY [ModelName], [ProcessingState], [OperationType]");
    }

    /// <summary>
    /// Aggregates the stored processing errors by model and error type, including how many there are
    /// and when the last retry happened.
    /// </summary>
    public static SqlQueryBuilder BuildProcessingErrorSummary()
    {
        return new SqlQueryBuilder(null)
            .Select(
                "[ModelName]",
                "[ErrorType]",
                "COUNT(*) AS [Count]",
                "MAX([LastRetry]) AS [LastRetry]")
            .From("[dbo].[SC_ProcessingErrors]", true)
            .AppendLine("GROUP BY [ModelName], [ErrorType]");
    }

    /// <summary>
    /// Returns the per-model change-tracking poll state together with the definition's setup state
    /// and its human-readable description, so the dashboard can answer "why does setup fail".
    /// </summary>
    public static SqlQueryBuilder BuildChangeTrackingState()
    {
        return new SqlQueryBuilder(null)
            .Select(
                "ct.[ModelName]",
                "ct.[ProcessingState]",
                "ct.[ProcessingDescription]",
                "ct.[TargetChangeTrackingVersion] - ct.[LastChangeTrackingVersion] AS [Backlog]",
                "ct.[LastChangeDetectedAt]",
                "ct.[ModifiedAt]",
                "def.[ChangeTrackingSetupState] AS [SetupState]",
                "def.[ChangeTrackingSetupDescription] AS [SetupDescription]")
            .AppendLine("FROM [dbo].[SC_ChangeTracking] ct")
            .AppendLine("LEFT JOIN [dbo].[SC_ChangeTrackingDefinition] def ON def.[ModelName] = ct.[ModelName]")
            .AppendLine("ORDER BY ct.[ModelName]");
    }

    /// <summary>
    /// Returns the distinct model names that have at least one configured operation, i.e. the set of
    /// models the connector actually syncs.
    /// </summary>
    public static SqlQueryBuilder BuildConfiguredModelNames()
    {
        return new SqlQueryBuilder(null)
            .SelectDistinct("[ModelName]")
            .From("[dbo].[SC_Config_ObjectOperations]", true)
            .AppendLine("WHERE [ModelName] IS NOT NULL");
    }

    /// <summary>
    /// Returns the approximate row count of each <c>SC_PrimaryKeys_%</c> table. The count is read
    /// from the partition statistics, so it never scans the tables themselves.
    /// </summary>
    public static SqlQueryBuilder BuildApproximateRowCounts()
    {
        var builder = new SqlQueryBuilder(null)
            .Select("t.[name] AS [TableName]", "SUM(p.[row_count]) AS [RowCount]")
            .AppendLine("FROM sys.tables t")
            .AppendLine("INNER JOIN sys.dm_db_partition_stats p ON p.[object_id] = t.[object_id] AND p.[index_id] IN (0, 1)")
            .AppendLine("WHERE t.[name] LIKE @tablePattern")
            .AppendLine("GROUP BY t.[name]");
        builder.Parameters.Add("tablePattern", PrimaryKeyTablePattern);
        return builder;
    }

    /// <summary>
    /// Returns the names of all tables matching the <c>SC_PrimaryKeys_%</c> pattern.
    /// </summary>
    public static SqlQueryBuilder BuildExistingPrimaryKeyTables()
    {
        return new SqlQueryBuilder(null)
            .Select("[name]")
            .AppendLine("FROM sys.tables")
            .WhereParameter("name", "LIKE", "tablePattern", PrimaryKeyTablePattern);
    }

    /// <summary>
    /// Returns the exact row count of a single primary-key table.
    /// </summary>
    public static SqlQueryBuilder BuildExactRowCount(string tableName)
    {
        return new SqlQueryBuilder(null)
            .Select("COUNT_BIG(*)")
            .From($"[dbo].[{tableName?.Replace("]", "]]")}]", false);
    }
}
