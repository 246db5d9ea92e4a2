/*
 * Builds the SQL Server commands that read, count, create and delete rows of the SC_ChangeRequests
 * table. Pending selection composes one T-SQL batch: it first checks whether due high-priority
 * rows exist, then runs one of two TOP queries, each guarded by the same NOT EXISTS clause that
 * lets only one request per key through at a time. The transfer-all paths fill a temporary #items
 * table with up to ten stringified key values read from a model's view, filtered by shop or price
 * list and by approval columns. They then append a consumer statement that either inserts change
 * requests or counts the rows. Apart from the approval column-type lookup, which runs through the
 * database context and is cached per instance, the methods only build SqlCommand objects and leave
 * executing them to the caller.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Factory;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Helpers;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Data;

namespace VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.CommandBuilders;

/// <summary>
/// Holds the collaborators that resolve key columns, table definitions and column types, plus a
/// per-instance cache of approval column types.
/// </summary>
internal class ChangeDetectionCommandBuilder
{
    private readonly IDatabaseContext _databaseContext;
    private readonly IPrimaryKeyManager _primaryKeyManager;
    private readonly ILogger<ChangeDetectionCommandBuilder> _logger;
    private readonly ITableDefinitionManager _tableDefinitionManager;
    /// <summary>
    /// Maps a (table, column) pair to its sys.types name; GetApprovalColumnTypeAsync fills it, and
    /// no shown code removes entries, so each pair is queried at most once per instance unless two
    /// calls race.
    /// </summary>
    private readonly ConcurrentDictionary<ApprovalColumnTypesKey, string> ApprovalColumnTypes = new();

    // Processing priority at or below which a change request is treated as high priority.
    private const int HighPriorityValue = 10;

    // Factor the selection limit is widened by while high-priority requests are pending.
    private const int HighPriorityModelFactor = 10;

    public ChangeDetectionCommandBuilder(IDatabaseContext databaseContext, IPrimaryKeyManager primaryKeyManager, ILogger<ChangeDetectionCommandBuilder> logger, ITableDefinitionManager tableDefinitionManager)
    {
        _tableDefinitionManager = tableDefinitionManager;
        _primaryKeyManager = primaryKeyManager;
        _databaseContext = databaseContext;
        _logger = logger;
    }

    /// <summary>
    /// States that count as an in-flight workload for a change request's key.
    /// A pending request is only selected while no other request with the same
    /// model, shop and ERP key is in one of these states; a New request holds back
    /// only the later New ones, so the earliest of them goes first.
    /// </summary>
    private static readonly ConnectivityProcessingState[] InFlightStates =
    [
        ConnectivityProcessingState.New,
        ConnectivityProcessingState.InProgress,
        ConnectivityProcessingState.BulkWaiting,
        ConnectivityProcessingState.BulkListActive,
        ConnectivityProcessingState.BulkPending,
        ConnectivityProcessingState.BulkErrorHandlingActive,
        ConnectivityProcessingState.ConnectivityError,
        ConnectivityProcessingState.ProcessingError,
    ];

    /// <summary>
    /// Reads every change request without a filter, using dirty reads, so rows from uncommitted
    /// transactions can appear.
    /// </summary>
    private const string GetChangeRequestObjectsCommand = "SELECT [Guid], [ModelName], [ShopId], [Retries], " +
                                                          " [Erp1], [Erp2], [Erp3], [Erp4], [Erp5], [Erp6], [Erp7], [Erp8], [Erp9], [Erp10], [ErpKeyColumns], " +
                                                          " [ProcessingPriority], [Source], [ProcessingState], [BulkId], [BulkOrder], [OperationType], [BatchUId], [ShopifyId], [CreatedAt] "
                                                          + " FROM [dbo].[SC_ChangeRequests] WITH(READUNCOMMITTED)";

    /// <summary>
    /// Consumer statement for the transfer-all batch; it only works inside that batch, where #items
    /// exists before it runs and is dropped after it.
    /// </summary>
    public const string ChangeRequestTransferAllCount = "SELECT COUNT(0) FROM #items";

    /// <summary>
    /// Deletes a single change request identified by its Guid.
    /// </summary>
    private const string DeleteChangeRequestObjectCommand = "DELETE FROM [dbo].[SC_ChangeRequests] WHERE " +
                                                            "  [Guid] = @Guid";

    /// <summary>
    /// The clause correlates on the alias KeySource, so any query it is appended to must give the
    /// outer change-request table that alias.
    /// </summary>
    private static void AppendNoSiblingInFlight(System.Text.StringBuilder sb)
    {
        // The "D" format writes each enum as its underlying integer, so the IN list holds plain
        // numbers rather than names.
        string inFlightStates = string.Join(", ", InFlightStates.Select(x => $"{x:D}"));

        sb.AppendLine("AND NOT EXISTS (");
        sb.AppendLine("    SELECT 1 FROM [dbo].[SC_ChangeRequests] AS InFlight WITH (READUNCOMMITTED)");
        sb.AppendLine("    WHERE InFlight.[Guid] <> KeySource.[Guid]");
        sb.AppendLine("      AND InFlight.[ModelName] = KeySource.[ModelName]");
        sb.AppendLine("      AND InFlight.[ShopId] = KeySource.[ShopId]");
        // Key equality covers all ten ERP slots; ISNULL maps NULL to '', so a NULL slot and an
        // empty-string slot count as the same key.
        for (int i = 1; i <= 10; i++)
        {
            sb.AppendLine($"      AND ISNULL(InFlight.[Erp{i}], '') = ISNULL(KeySource.[Erp{i}], '')");
        }

        sb.AppendLine($"      AND InFlight.[ProcessingState] IN ({inFlightStates})");
        // Any non-New in-flight sibling blocks the candidate regardless of time. A New sibling
        // blocks only when it was created earlier, or at the same CreatedAt with a smaller Guid.
        // For two New rows created at the same instant, the one with the lower Guid is picked
        // first and the other waits.
        sb.AppendLine($"      AND (InFlight.[ProcessingState] <> {ConnectivityProcessingState.New:D} OR InFlight.[CreatedAt] < KeySource.[CreatedAt]");
        sb.AppendLine("        OR (InFlight.[CreatedAt] = KeySource.[CreatedAt] AND InFlight.[Guid] < KeySource.[Guid]))");
        sb.AppendLine(")");
    }

    /// <summary>
    /// Selects the pending change requests that are due. While any due high-priority request
    /// exists, only high-priority requests are returned (with a widened limit); otherwise all
    /// due requests are returned. Requests whose key has another request in flight, or an
    /// earlier new one, are skipped.
    /// </summary>
    public SqlCommand GetPendingChangeRequestObjects(int limit)
    {
        var sb = new System.Text.StringBuilder();
        // The IF counts due high-priority rows with exactly the filter of the first branch, so
        // that branch runs only when it can return at least one row.
        sb.AppendLine("""
            IF ((SELECT COUNT(0) FROM [dbo].[SC_ChangeRequests] AS KeySource WITH(READUNCOMMITTED)
            """);
        sb.AppendLine($"""
            WHERE KeySource.[ProcessingPriority] <= {HighPriorityValue}
            AND KeySource.[ProcessingState] = @stateNew
            AND (KeySource.[NextAttemptAt] IS NULL OR KeySource.[NextAttemptAt] <= @now)
            """);
        AppendNoSiblingInFlight(sb);
        // Closes the COUNT subquery opened above and completes the IF condition.
        sb.AppendLine(") > 0)");
        sb.AppendLine("BEGIN");
        // The high-priority branch widens the limit, so limit 50 gives TOP 500. The self-join on
        // Guid keeps KeySource for filtering and correlation, while Data supplies the output
        // columns.
        sb.AppendLine($"""
            SELECT TOP {limit * HighPriorityModelFactor} Data.[Guid], Data.[ModelName], Data.[ShopId], Data.[Retries],
            Data.[Erp1], Data.[Erp2], Data.[Erp3], Data.[Erp4], Data.[Erp5], Data.[Erp6], Data.[Erp7], Data.[Erp8], Data.[Erp9], Data.[Erp10], Data.[ErpKeyColumns],
            Data.[ProcessingPriority], Data.[Source], Data.[ProcessingState], Data.[BulkId], Data.[BulkOrder], Data.[OperationType], Data.[BatchUId], Data.[ShopifyId], Data.[CreatedAt]
            FROM [dbo].[SC_ChangeRequests] AS KeySource WITH(READUNCOMMITTED)
            INNER JOIN [dbo].[SC_ChangeRequests] AS Data WITH (READUNCOMMITTED) ON KeySource.[Guid] = Data.[Guid]
            WHERE KeySource.[ProcessingPriority] <= {HighPriorityValue}
            AND KeySource.[ProcessingState] = @stateNew
            AND (KeySource.[NextAttemptAt] IS NULL OR KeySource.[NextAttemptAt] <= @now)
            """);
        AppendNoSiblingInFlight(sb);
        // A lower ProcessingPriority number is served first, and within one priority the oldest
        // CreatedAt is served first.
        sb.AppendLine("ORDER BY KeySource.[ProcessingPriority] ASC, KeySource.[CreatedAt] ASC");
        sb.AppendLine("END");
        sb.AppendLine("ELSE");
        sb.AppendLine("BEGIN");
        // The fallback branch has no priority filter, so it takes due New requests of any priority
        // up to the plain limit, in the same order.
        sb.AppendLine($"""
            SELECT TOP {limit} Data.[Guid], Data.[ModelName], Data.[ShopId], Data.[Retries],
            Data.[Erp1], Data.[Erp2], Data.[Erp3], Data.[Erp4], Data.[Erp5], Data.[Erp6], Data.[Erp7], Data.[Erp8], Data.[Erp9], Data.[Erp10], Data.[ErpKeyColumns],
            Data.[ProcessingPriority], Data.[Source], Data.[ProcessingState], Data.[BulkId], Data.[BulkOrder], Data.[OperationType], Data.[BatchUId], Data.[ShopifyId], Data.[CreatedAt]
            FROM [dbo].[SC_ChangeRequests] AS KeySource WITH(READUNCOMMITTED)
            INNER JOIN [dbo].[SC_ChangeRequests] AS Data WITH (READUNCOMMITTED) ON KeySource.[Guid] = Data.[Guid]
            WHERE KeySource.[ProcessingState] = @stateNew
            AND (KeySource.[NextAttemptAt] IS NULL OR KeySource.[NextAttemptAt] <= @now)
            """);
        AppendNoSiblingInFlight(sb);
        sb.AppendLine("ORDER BY KeySource.[ProcessingPriority] ASC, KeySource.[CreatedAt] ASC");
        sb.AppendLine("END");
        // The command has no connection set; the caller attaches one and executes it.
        SqlCommand sqlCommand = new(sb.ToString());
        sqlCommand.Parameters.AddWithValue("@stateNew", ConnectivityProcessingState.New);
        // @now is fixed when the command is built and uses the local clock, so NextAttemptAt is
        // compared against that moment rather than the time the batch runs.
        sqlCommand.Parameters.AddWithValue("@now", DateTime.Now);
        return sqlCommand;
    }

    /// <summary>
    /// Returns the unfiltered select of all change requests; it takes no parameters.
    /// </summary>
    public SqlCommand GetChangeRequestObjects()
    {
        return new SqlCommand(GetChangeRequestObjectsCommand);
    }

    private static string GetChangeRequestMetadataCommand(string? modelName = null)
    {
        string modelSelect = string.IsNullOrEmpty(modelName)
            ? "WHERE ModelName IN (SELECT ModelName FROM SC_ChangeRequests WITH (NOLOCK) GROUP BY ModelName)"
            : "WHERE ModelName = @ModelName";
        return $"""
                SELECT RootModelName, SUM(InProgressCount) AS InProgressCount, SUM(SystemErrorCount) AS SystemErrorCount, SUM(UnprocessedCount) AS UnprocessedCount,
                SUM(ProcessingErrorsCount) AS ProcessingErrorsCount FROM
                (SELECT 
                	Models.ModelName as ModelName,
                    Models.RootModelName as RootModelName,
                	(
                		SELECT COUNT(0) AS InProgressCount 
                		FROM [dbo].[SC_ChangeRequests] WITH (NOLOCK) 
                		WHERE [dbo].[SC_ChangeRequests].ModelName = Models.ModelName AND ProcessingState = 2
                	) AS InProgressCount,
                	(
                		SELECT COUNT(0) AS SystemErrorCount
                		FROM [dbo].[SC_ChangeRequests] WITH (NOLOCK)
                		WHERE [dbo].[SC_ChangeRequests].ModelName = Models.ModelName AND ProcessingState = 4
                	) AS SystemErrorCount,
                	(
                		SELECT COUNT(0) AS UnprocessedCount
                		FROM [dbo].[SC_ChangeRequests] WITH (NOLOCK)
                		WHERE [dbo].[SC_ChangeRequests].ModelName = Models.ModelName
                	) AS UnprocessedCount,
                	(
                		SELECT COUNT(0) AS ProcessingErrorsCount
                		FROM [dbo].[SC_ChangeRequests] WITH (NOLOCK)
                		WHERE ModelName = Models.ModelName
                			-- Alle ChangeRequests mit Fehlerbeitungsfehler-Quelle
                			AND [Source] IN (40, 41)
                	) AS ProcessingErrorsCount

                FROM [dbo].[SC_ChangeTrackingDefinition] AS Models WITH (NOLOCK)
                {modelSelect}
                GROUP BY ModelName, RootModelName) result
                GROUP BY RootModelName
                """;
    }

    public static SqlCommand GetChangeRequestMetadata(string? modelName = null)
    {
        SqlCommand cmd = new(GetChangeRequestMetadataCommand(modelName));

        if (!string.IsNullOrEmpty(modelName))
        {
            cmd.Parameters.Add("@ModelName", SqlDbType.VarChar).Value = modelName;
        }

        return cmd;
    }

    /// <summary>
    /// Produces the ON condition that joins the view alias v to one approval table, as column
    /// equalities separated by AND.
    /// </summary>
    private async Task<string> GetApprovalJoinConditionAsync(IEnumerable<string> keyColumns, IShopObjectApprovalMapping approval)
    {
        // Relation mappings redirect a key column of the view to a differently named column in the
        // approval table; lookup by key name ignores case.
        Dictionary<string, string> relations = approval.RelationMappings.ToDictionary(x => x.ObjectColumn, x => x.RelatedToColumn, StringComparer.OrdinalIgnoreCase);

        var columns = await _tableDefinitionManager.GetAsync(approval.Table);
        // Each key gets a target column, either its relation target or its own name. Joining with
        // the table's columns on NameInvariant drops keys whose target is not in the approval
        // table, and the result follows the table's column order. For keys KeyA and KeyB, where
        // KeyB relates to ColB, the condition reads "v.KeyA = T.KeyA AND v.KeyB = T.colb".
        IEnumerable<Tuple<string, string>> keyColumnPairs = columns.Columns.Join(GetCombinedKeyColumns(keyColumns, relations), c => c.NameInvariant, k => k.Item2, (c, k) => k);

        return string.Join(" AND ", keyColumnPairs.Select(x => $"v.{x.Item1} = {approval.Table}.{x.Item2}"));

        IEnumerable<Tuple<string, string>> GetCombinedKeyColumns(IEnumerable<string> combinedKeyColumns, Dictionary<string, string> keyColumnRelations)
        {
            foreach (string keyColumnName in combinedKeyColumns)
            {
                if (keyColumnRelations.TryGetValue(keyColumnName, out string? relatedToColumn))
                {
                    // The relation target is lowercased before being matched against
                    // NameInvariant; keys without a relation are matched by their own name
                    // unchanged.
                    yield return Tuple.Create(keyColumnName, relatedToColumn.ToLowerInvariant());
                    continue;
                }

                yield return Tuple.Create(keyColumnName, keyColumnName);
            }
        }
    }

    /// <summary>
    /// Builds the batch that materialises the matching keys into #items and runs consumerCommand
    /// against it.
    /// </summary>
    private async Task<string> GetTransferAllCommandAsync(string viewName, IReadOnlyList<string> keyColumns, IShopObjectApprovalMapping[] approvals, string consumerCommand, string? additionalWhere = null)
    {
        // Always yields ten expressions: the first key columns cast to varchar(900) and '' for the
        // unused slots. Three keys give three CASTs and seven ''; keys beyond the tenth are
        // ignored.
        IEnumerable<string> keys = Enumerable.Range(0, 10).Select(x => x < keyColumns.Count ? "CAST(v." + keyColumns[x] + " as varchar(900))" : "''");
        string viewKeys = string.Join(", ", keys);

        // Each approval table is joined once even when several approvals point at it; the column
        // conditions of all approvals are still ORed below, so a row passes when any approval
        // column marks it approved.
        string[] joins = await approvals.DistinctBy(x => x.Table).ToAsyncEnumerable().Select(async (IShopObjectApprovalMapping a, CancellationToken _) =>
        {
            string joinObject = a.Table;
            string joinCondition = await GetApprovalJoinConditionAsync(keyColumns, a);
            return $"INNER JOIN {joinObject} ON {joinCondition}";
        }).ToArrayAsync();
        string joinString = string.Join("    " + Environment.NewLine + "    ", joins);

        string?[] approvalWheres = await approvals.ToAsyncEnumerable().Select(async (IShopObjectApprovalMapping a, CancellationToken _) => await GetApprovalWhereAsync(a)).ToArrayAsync();
        // Approvals whose column is missing from the table definition return null and are dropped
        // here. If none remain, no approval filter is applied at all.
        string approvalsString = string.Join(" OR ", approvalWheres.Where(x => !string.IsNullOrEmpty(x)));
        bool approvalsStringAvailable = approvalsString.Length > 0;
        string whereString;
        // With no extra filter, the WHERE holds only the approvals. With one, the extra filter is
        // ANDed with the parenthesised OR of the approvals, so the OR cannot override the shop or
        // price-list condition.
        if (string.IsNullOrWhiteSpace(additionalWhere))
        {
            whereString = approvalsStringAvailable ? "WHERE " + approvalsString : "";
        }
        else
        {
            whereString = approvalsStringAvailable ? "WHERE " + additionalWhere + " AND (" + approvalsString + ")" : "WHERE " + additionalWhere;
        }

        // The batch creates #items, fills it, runs the consumer and drops the table, so the
        // consumer must run in the same batch and must not drop #items itself.
        string createItemsCommand = $"""
            CREATE TABLE #items (
                Erp1 varchar(900), 
                Erp2 varchar(900), 
                Erp3 varchar(900), 
                Erp4 varchar(900), 
                Erp5 varchar(900), 
                Erp6 varchar(900), 
                Erp7 varchar(900), 
                Erp8 varchar(900), 
                Erp9 varchar(900), 
                Erp10 varchar(900)
            )

            INSERT INTO #items
            SELECT {viewKeys}
            FROM {viewName} v
            {joinString}
            {whereString}

            {consumerCommand}

            DROP TABLE #items
            """;

        return createItemsCommand;
    }

    /// <summary>
    /// Returns the SQL type name of an approval column, hitting the database only on a cache miss.
    /// </summary>
    private async Task<string> GetApprovalColumnTypeAsync(IShopObjectApprovalMapping approval)
    {
        ApprovalColumnTypesKey key = new(approval.Table, approval.Column);

        if (ApprovalColumnTypes.TryGetValue(key, out string? type))
        {
            return type;
        }

        // Two concurrent misses may both query; TryAdd keeps the first stored value, and each
        // caller still returns the value it read.
        type = await StaticSqlHelper.ExecuteScalarAsync<string>(_databaseContext, GetColumnTypeCommand(key.Table, key.Column));
        _ = ApprovalColumnTypes.TryAdd(key, type);

        return type;
    }

    /// <summary>
    /// Looks up the declared type name of a column by table and column name through the catalog
    /// views sys.columns, sys.tables and sys.types.
    /// </summary>
    private static SqlCommand GetColumnTypeCommand(string table, string column)
    {
        SqlCommand cmd = new();

        System.Text.StringBuilder sb = new();
        sb.AppendLine("SELECT sys.types.name as [type]");
        sb.AppendLine("FROM sys.columns");
        sb.AppendLine("INNER JOIN sys.tables ON sys.columns.object_id = sys.tables.object_id");
        sb.AppendLine("INNER JOIN sys.types ON sys.columns.user_type_id = sys.types.user_type_id");
        sb.AppendLine("WHERE sys.tables.name = @tableName");
        sb.AppendLine("AND sys.columns.name = @columnName");

        cmd.Parameters.AddWithValue("tableName", table);
        cmd.Parameters.AddWithValue("columnName", column);
        cmd.CommandText = sb.ToString();

        return cmd;
    }

    /// <summary>
    /// Returns the approval predicate for one mapping, or null when the table definition has no
    /// column of that name (matched ignoring case).
    /// </summary>
    private async Task<string?> GetApprovalWhereAsync(IShopObjectApprovalMapping approval)
    {
        IColumn? approvalColumn = (await _tableDefinitionManager.GetAsync(approval.Table)).Columns.FirstOrDefault(x => string.Equals(x.NameInvariant, approval.Column, StringComparison.OrdinalIgnoreCase));
        if (approvalColumn == null)
        {
            return null;
        }

        string approvalColumnType = await GetApprovalColumnTypeAsync(approval);

        // KHKBoolean columns count as approved at -1, bit columns at 1, and any other type at any
        // positive value. ISNULL(…, 0) makes a NULL column count as not approved in all three
        // cases.
        string whereApproved = approvalColumnType switch
        {
            "KHKBoolean" => "= -1",
            "bit" => "= 1",
            _ => "> 0"
        };

        return $"ISNULL({approval.Table}.{approval.Column}, 0) {whereApproved}";
    }

    private async Task<SqlCommand> BuildTransferAllCommandAsync(string modelName, short shopId, IEnumerable<IShopObjectApprovalMapping> approvals, string consumerCommand)
    {
        string viewName = $"[dbo].[{VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Const.TableNames.SyncTables.GetViewName(modelName)}]";
        var primaryKeyDefinition = await _primaryKeyManager.GetPrimaryKeyDefinitionAsync(modelName);

        // Without the key column list, the #items slots and the join conditions cannot be built,
        // so the method throws instead of returning a command.
        if (primaryKeyDefinition?.PrimaryKeyColumnsOfficeLine == null)
        {
            throw new InvalidOperationException($"PrimaryKeyDefinition for model '{modelName}' must not be null!");
        }

        List<string> keyColumns = primaryKeyDefinition.PrimaryKeyColumnsOfficeLine;

        string createItemsCommand = await GetTransferAllCommandAsync(viewName, keyColumns, approvals.ToArray(), consumerCommand, "v.[ShopId] = @ShopId");

        SqlCommand sqlCommand = new(createItemsCommand);
        sqlCommand.Parameters.Add("@ModelName", SqlDbType.VarChar).Value = ConversionHelper.ToString(modelName);
        sqlCommand.Parameters.Add("@ShopId", SqlDbType.SmallInt).Value = shopId;
        // The key column names are joined with ';', so keys "a" and "b" are stored as "a;b". The
        // count consumer ignores @ModelName and @ErpKeyColumns; only the insert consumer uses
        // them.
        sqlCommand.Parameters.Add("@ErpKeyColumns", SqlDbType.VarChar).Value = ConversionHelper.ToString(string.Join(";", keyColumns));

        return sqlCommand;
    }

    /// <summary>
    /// Inserts one New change request per #items row, marked with the transfer-all source and the
    /// given priority, then selects the #items row count. Because the INSERT returns no result set,
    /// that count is the batch's scalar result.
    /// </summary>
    private static string GetChangeRequestTransferAllInsertCommand(int processingPriority)
    {
        return $"""

                INSERT INTO [dbo].[SC_ChangeRequests] (
                    [ModelName], [ShopId],
                    [Erp1], [Erp2], [Erp3], [Erp4], [Erp5], [Erp6], [Erp7], [Erp8], [Erp9], [Erp10],
                    [ErpKeyColumns],
                    [ProcessingPriority], [Source], [ProcessingState])
                SELECT
                    @ModelName, @ShopId,
                    Erp1, Erp2, Erp3, Erp4, Erp5, Erp6, Erp7, Erp8, Erp9, Erp10,
                    @ErpKeyColumns,
                    {processingPriority}, {ChangeRequestSource.ChangeRequestTransferAll:D}, {ConnectivityProcessingState.New:D}
                FROM #items

                SELECT COUNT(0) FROM #items;
            """;
    }

    /// <summary>
    /// Queues a change request for every approved key of the model in one shop and reports how many
    /// were queued.
    /// </summary>
    public async Task<SqlCommand> TransferAllAsync(string modelName, short shopId, IEnumerable<IShopObjectApprovalMapping> approvals, int processingPriority)
    {
        return await BuildTransferAllCommandAsync(modelName, shopId, approvals, GetChangeRequestTransferAllInsertCommand(processingPriority));
    }

    /// <summary>
    /// Same batch as TransferAllAsync, but only counts the matching keys and writes nothing.
    /// </summary>
    public async Task<SqlCommand> GetTransferAllCountAsync(string modelName, short shopId, IEnumerable<IShopObjectApprovalMapping> approvals)
    {
        return await BuildTransferAllCommandAsync(modelName, shopId, approvals, ChangeRequestTransferAllCount);
    }

    /// <summary>
    /// Takes the key columns from the cached data-object template instead of the primary-key
    /// manager. When they lack listeid or mandant, it logs an error and returns null instead of a
    /// command.
    /// </summary>
    private async Task<SqlCommand> BuildTransferArticlePricesForPriceListCommandAsync(string modelName, string priceListId, string mandant, IEnumerable<IShopObjectApprovalMapping> approvals, string consumerCommand, ICachedDataFactory cachedDataFactory)
    {
        IDataObjectTemplate dataObjectTemplate = await cachedDataFactory.GetDataObjectTemplateAsync(modelName);
        string viewName = $"[dbo].[{VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Const.TableNames.SyncTables.GetViewName(modelName)}]";
        IPrimaryKeyDefinition primaryKeyDefinition = await dataObjectTemplate.GetPrimaryKeysAsync();

        List<string> keyColumns = primaryKeyDefinition.PrimaryKeyColumnsOfficeLine;

        if (KeyColumnsAreIncompatible(keyColumns))
        {
            _logger.LogError($"Can't sync ArticlePrices for PriceList {priceListId}. PrimaryKeyDefinitions doesn't have listeid or mandant.");
            return null!;
        }

        string createItemsCommand = await GetTransferArticlePricesForPriceListCommandAsync(viewName, keyColumns, approvals.ToArray(), consumerCommand);

        SqlCommand sqlCommand = new(createItemsCommand);
        sqlCommand.Parameters.Add("@ModelName", SqlDbType.VarChar).Value = ConversionHelper.ToString(modelName);
        sqlCommand.Parameters.Add("@ErpKeyColumns", SqlDbType.VarChar).Value = ConversionHelper.ToString(string.Join(";", keyColumns));
        // A null price list or mandant is sent as DBNull so that the parameter still exists in the
        // command.
        sqlCommand.Parameters.Add("@PriceListId", SqlDbType.VarChar).Value = (object?)priceListId ?? DBNull.Value;
        sqlCommand.Parameters.Add("@Mandant", SqlDbType.VarChar).Value = (object?)mandant ?? DBNull.Value;

        return sqlCommand;
    }

    private async Task<string> GetTransferArticlePricesForPriceListCommandAsync(string viewName, IReadOnlyList<string> keyColumns, IShopObjectApprovalMapping[] approvals, string consumerCommand)
    {
        string additionalWhere = "v.listeId = @PriceListId AND v.mandant = @Mandant";
        return await GetTransferAllCommandAsync(viewName, keyColumns, approvals, consumerCommand, additionalWhere);
    }

    /// <summary>
    /// Compares names case-insensitively and returns false as soon as both listeid and mandant have
    /// been seen. It returns true otherwise, including for an empty list.
    /// </summary>
    private static bool KeyColumnsAreIncompatible(List<string> keyColumns)
    {
        var hasListeId = false;
        var hasMandant = false;
        foreach (var keyColumn in keyColumns)
        {
            if (string.Equals(keyColumn, "listeid", StringComparison.InvariantCultureIgnoreCase))
            {
                hasListeId = true;
            }
            else if (string.Equals(keyColumn, "mandant", StringComparison.InvariantCultureIgnoreCase))
            {
                hasMandant = true;
            }

            if (hasListeId && hasMandant)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Queues change requests for the article prices of one price list and mandant, using the same
    /// insert consumer as the shop-wide transfer.
    /// </summary>
    public async Task<SqlCommand> TransferArticlePricesForPriceListAsync(string modelName, string priceListId, string mandant, IEnumerable<IShopObjectApprovalMapping> approvals, int processingPriority, ICachedDataFactory cachedDataFactory)
    {
        return await BuildTransferArticlePricesForPriceListCommandAsync(modelName, priceListId, mandant, approvals, GetChangeRequestTransferAllInsertCommand(processingPriority), cachedDataFactory);
    }

    /// <summary>
    /// Builds the delete for one change request, with the Guid bound as uniqueidentifier.
    /// </summary>
    public static SqlCommand DeleteChangeRequestObject(Guid guid)
    {
        SqlCommand cmd = new(DeleteChangeRequestObjectCommand);

        cmd.Parameters.Add("@Guid", SqlDbType.UniqueIdentifier).Value = ConversionHelper.ToGuid(guid);

        return cmd;
    }

    /// <summary>
    /// Record-struct equality compares both strings with ordinal, case-sensitive equality, so the
    /// cache treats names that differ only in case as separate keys.
    /// </summary>
    private readonly record struct ApprovalColumnTypesKey(string Table, string Column);
}
