/*
 * Creates and updates rows in the change-request queue table in SQL Server. It creates rows for
 * child records, reads discriminator values back from a view, changes a row's model name,
 * discards, parks and releases waiting rows, and moves rows into bulk, batch or product-operation
 * waiting states. Some work goes through query builders and the inherited ExecuteAsync or
 * GetDataTableAsync. Other work uses a SqlCommand run by StaticSqlHelper against the shared
 * DatabaseContext, and every SqlCommand here gets a 300-second timeout. The primary key manager
 * supplies each model's ERP key columns, and the view override registry maps a requested view name
 * to the one actually queried.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Const;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Query;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.View;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.CommandBuilders;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Model;
using Microsoft.Data.SqlClient;
using System.Data;

namespace VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.DataContext
{
    internal class ChangeRequestContext : DataProvider, IChangeRequestContext
    {
        /// <summary>
        /// Gives each model's primary key definition. Its PrimaryKeyColumnsOfficeLine list drives
        /// the join in GetChangeRequestDiscriminatorsAsync and the column count passed to duplicate
        /// cleanup.
        /// </summary>
        private readonly IPrimaryKeyManager _primaryKeyManager;
        /// <summary>
        /// Turns the view name a caller passes into the view name actually used in SQL.
        /// </summary>
        private readonly IViewOverrideRegistry _viewOverrideRegistry;

        public ChangeRequestContext(IDatabaseContext databaseContext, IPrimaryKeyManager primaryKeyManager, IViewOverrideRegistry viewOverrideRegistry, IQueryBuilderFactory queryBuilderFactory) : base(databaseContext, queryBuilderFactory)
        {
            _primaryKeyManager = primaryKeyManager;
            _viewOverrideRegistry = viewOverrideRegistry;
        }

        /// <summary>
        /// Builds one T-SQL batch and sends it in a single ExecuteAsync call. The batch copies the
        /// matching view rows into a temp table, inserts queue rows from it, then drops the temp
        /// table. Returns true only when the returned count is above zero, and only in that case
        /// runs CleanupQueueAsync for the model.
        /// </summary>
        public async Task<bool> CreateChildrenChangeRequestsAsync(SynchronizedModel synchronizedModel, ErpPrimaryKey erpPrimaryKey, string viewName)
        {
            #region Query Builders

            var erpPrimaryKeyColumns = erpPrimaryKey.Keys;
            var effectiveViewName = _viewOverrideRegistry.ResolveEffectiveViewName(viewName);
            var selectBuilder = QueryBuilderFactory.GetSqlBuilder();
            var modelName = synchronizedModel.ClassName;
            var tempTablePrefix = "#PendingOperations";
            // The "N" Guid format gives 32 hex digits with no hyphens, for example
            // "#PendingOperations_Customer_<32 hex digits>". Calls for the same model therefore
            // never share a temp table name, and the leading '#' makes it a session-local temp
            // table.
            var tempTableName = $"{tempTablePrefix}_{modelName}_{Guid.NewGuid():N}";

            // Select the mapped items into a temp table part
            selectBuilder.AppendLine("SELECT * INTO " + tempTableName + " FROM (");
            // Supplies the inner SELECT: effective view rows joined to the shop configuration and
            // filtered by the key values in erpPrimaryKey.
            selectBuilder = AddMappedTables(selectBuilder, erpPrimaryKey, effectiveViewName);
            selectBuilder.AppendLine(") AS Result");

            // Empty lines keep the SELECT INTO, the guarded INSERT and the DROP as separate
            // statements in the script.
            selectBuilder.AppendLine("");

            // Insert the respective changes based on the temp table into the processing table part
            selectBuilder = AddChangeRequestsInsert(selectBuilder, synchronizedModel, erpPrimaryKeyColumns, tempTableName);

            selectBuilder.AppendLine("");

            // Drop the temp table
            selectBuilder.AppendLine($"DROP TABLE {tempTableName}");

            #endregion

            // Invoke combined query
            var inserted = await ExecuteAsync(selectBuilder);
            // A zero or negative count means nothing new was queued, so the duplicate cleanup is
            // skipped.
            if (inserted <= 0)
            {
                return false;
            }

            // If there are changes created, the queue cleanup needs to run afterwards
            await CleanupQueueAsync(synchronizedModel.ClassName);

            return true;
        }

        /// <summary>
        /// Inserts a single queue row for one child record with fixed values: priority 50000, state
        /// New, source ChildrenProcessing and operation Update. Returns true only when exactly one
        /// row is affected.
        /// </summary>
        public async Task<bool> CreateChildChangeRequestAsync(short shopId, string modelName, ErpPrimaryKey erpPrimaryKey)
        {
            // ReSharper disable once PossibleNullReferenceException
            var erpPrimaryKeyColumns = erpPrimaryKey.Select(x => x.Key).ToArray();

            var builder = QueryBuilderFactory.GetSqlBuilder();
            var parameters = new Dictionary<string, object?>();

            for (int i = 0; i < erpPrimaryKey.Count; i++)
            {
                var primaryKeyValue = erpPrimaryKey.ElementAt(i).Value;
                parameters.Add($"Erp{i + 1}", primaryKeyValue);
            }

            parameters.Add("ShopId", shopId);
            parameters.Add("ProcessingPriority", 50000);
            parameters.Add("ProcessingState", ConnectivityProcessingState.New);
            parameters.Add("ModelName", modelName);
            parameters.Add("ErpKeyColumns", string.Join(";", erpPrimaryKeyColumns));
            parameters.Add("Source", ChangeRequestSource.ChildrenProcessing);
            parameters.Add("OperationType", CrudOperationType.Update);

            // Builds the column list from the same names used as dictionary keys, so each column
            // name matches a parameter name exactly.
            var columns = erpPrimaryKeyColumns.Select((_, i) => $"Erp{i + 1}").ToList();
            columns.AddRange(new[]
            {
                "ShopId",
                "ProcessingPriority",
                "ProcessingState",
                "ModelName",
                "ErpKeyColumns",
                "Source",
                "OperationType"
            });

            // Sort the columns to make it consistent and in most queries cached for better performance
            var keys = columns.OrderBy(x => x, StringComparer.OrdinalIgnoreCase).ToArray();

            // The sorted column array sets the column order of the INSERT. The dictionary supplies
            // the value for each name.
            builder.InsertInto(TableNames.ChangeTrackingDefinition.TableChangeRequests, keys).Values(parameters);

            var inserted = await ExecuteAsync(builder);

            return inserted == 1;
        }
        
        /// <summary>
        /// For every queue row of the model in the given state, joins back to the effective view on
        /// the ERP key columns. Returns the MAX of the discriminator column per request Guid.
        /// Throws InvalidOperationException when the model has no primary key definition, and
        /// returns an empty map when the definition lists no key columns.
        /// </summary>
        public async Task<IReadOnlyDictionary<Guid, int>> GetChangeRequestDiscriminatorsAsync(string modelName, ConnectivityProcessingState state, string viewName, string discriminatorColumn)
        {
            var primaryKeyDefinition = await _primaryKeyManager.GetPrimaryKeyDefinitionAsync(modelName) ?? throw new InvalidOperationException($"No PrimaryKeyDefinition found for '{modelName}'.");
            var erpKeyColumns = primaryKeyDefinition.PrimaryKeyColumnsOfficeLine;
            if (erpKeyColumns.Count == 0)
            {
                return new Dictionary<Guid, int>();
            }

            var effectiveViewName = _viewOverrideRegistry.ResolveEffectiveViewName(viewName);
            // Example: key columns [Mandant, ItemCode] produce "v.[Mandant] = cr.[Erp1] AND
            // v.[ItemCode] = cr.[Erp2]". This follows the same Erp numbering used when queue rows
            // are inserted.
            var joinCondition = string.Join(" AND ", erpKeyColumns
                .Select((column, i) => $"v.[{column}] = cr.[Erp{i + 1}]"));
            // Doubling ']' keeps the name valid inside bracket quoting, so a column named a]b is
            // written as [a]]b].
            var quotedDiscriminatorColumn = discriminatorColumn?.Replace("]", "]]");

            const string tableName = TableNames.ChangeTrackingDefinition.TableChangeRequests;
            // GROUP BY Guid together with MAX reduces several view rows that match one key to a
            // single value per request.
            var sql = $"SELECT cr.[Guid] AS [Guid], MAX(v.[{quotedDiscriminatorColumn}]) AS [Value] " +
                      $"FROM {tableName} cr WITH (NOLOCK) " +
                      $"INNER JOIN [{effectiveViewName}] v WITH (NOLOCK) ON {joinCondition} " +
                      "WHERE cr.[ModelName] = @ModelName AND cr.[ProcessingState] = @State " +
                      "GROUP BY cr.[Guid]";

            var command = new SqlCommand(sql)
            {
                CommandTimeout = 300
            };

            command.Parameters.Add("@ModelName", SqlDbType.VarChar).Value = modelName;
            // The state travels as a smallint, taken from the enum by a short cast.
            command.Parameters.Add("@State", SqlDbType.SmallInt).Value = (short)state;

            var result = new Dictionary<Guid, int>();
            var dataTable = await StaticSqlHelper.GetDataTableAsync(DatabaseContext, command, false);
            foreach (DataRow row in dataTable.Rows)
            {
                // Rows whose Guid cell is not a Guid, for example DBNull, are skipped.
                if (row["Guid"] is not Guid guid)
                {
                    continue;
                }

                // A NULL aggregate leaves the request out of the map, so callers see a missing key
                // rather than 0. Convert.ToInt32 throws OverflowException for values outside the
                // int range.
                if (row["Value"] != DBNull.Value)
                {
                    result[guid] = Convert.ToInt32(row["Value"]);
                }
            }

            return result;
        }

        /// <summary>
        /// Sets ModelName on the listed queue rows in one UPDATE. An empty collection returns
        /// before any SQL is built.
        /// </summary>
        public async Task UpdateModelNameAsync(IReadOnlyCollection<Guid> changeRequestGuids, string modelName)
        {
            if (changeRequestGuids.Count == 0)
            {
                return;
            }

            var guids = changeRequestGuids.ToArray();
            // Each Guid gets its own parameter, for example three Guids give "IN (@Guid0, @Guid1,
            // @Guid2)". Together with @ModelName, SQL Server's limit of 2100 parameters per
            // request bounds how many Guids one call can carry.
            var guidParameters = guids.Select((_, i) => $"@Guid{i}").ToArray();

            var sql = $"UPDATE {TableNames.ChangeTrackingDefinition.TableChangeRequests} " +
                      $"SET [ModelName] = @ModelName " +
                      $"WHERE [Guid] IN ({string.Join(", ", guidParameters)})";

            var command = new SqlCommand(sql) { CommandTimeout = 300 };
            command.Parameters.Add("@ModelName", SqlDbType.VarChar).Value = modelName;
            for (var i = 0; i < guids.Length; i++)
            {
                command.Parameters.Add(guidParameters[i], SqlDbType.UniqueIdentifier).Value = guids[i];
            }

            await StaticSqlHelper.ExecuteNonQueryAsync(DatabaseContext, command, false);
        }

        /// <summary>
        /// Runs the reset command from ChangeRequestCommandBuilder for the two states and returns
        /// the integer scalar the command yields.
        /// </summary>
        public async Task<int> ResetStuckOperationsAsync(ConnectivityProcessingState stuckState, ConnectivityProcessingState resetState)
        {
            var command = ChangeRequestCommandBuilder.GetResetStuckOperationsCommand(stuckState, resetState);
            command.CommandTimeout = 300;
            return await StaticSqlHelper.ExecuteScalarAsync<int>(DatabaseContext, command, false);
        }

        /// <summary>
        /// An empty collection returns 0 without reaching the database. Otherwise returns the
        /// integer scalar of the discard command.
        /// </summary>
        public async Task<int> DiscardAsync(IReadOnlyCollection<Guid> changeRequestGuids)
        {
            if (changeRequestGuids.Count == 0)
            {
                return 0;
            }

            var command = ChangeRequestCommandBuilder.GetDiscardCommand(changeRequestGuids);
            command.CommandTimeout = 300;
            return await StaticSqlHelper.ExecuteScalarAsync<int>(DatabaseContext, command, false);
        }

        /// <summary>
        /// An empty collection is a no-op. Otherwise runs the park command for the given Guids and
        /// parent model name.
        /// </summary>
        public async Task ParkWaitersAsync(IReadOnlyCollection<Guid> changeRequestGuids, string parentModelName)
        {
            if (changeRequestGuids.Count == 0)
            {
                return;
            }

            var command = ChangeRequestCommandBuilder.GetParkWaitersCommand(changeRequestGuids, parentModelName);
            command.CommandTimeout = 300;
            await StaticSqlHelper.ExecuteNonQueryAsync(DatabaseContext, command, false);
        }

        /// <summary>
        /// Returns the integer scalar of the release command for the given shop and parent model.
        /// </summary>
        public async Task<int> ReleaseWaitersAsync(short shopId, string parentModelName)
        {
            var command = ChangeRequestCommandBuilder.GetReleaseWaitersCommand(shopId, parentModelName);
            command.CommandTimeout = 300;
            return await StaticSqlHelper.ExecuteScalarAsync<int>(DatabaseContext, command, false);
        }

        /// <summary>
        /// Passes the number of OfficeLine key columns to the duplicate-delete command. Throws
        /// InvalidOperationException when the model has no primary key definition, which also
        /// surfaces from CreateChildrenChangeRequestsAsync after its insert.
        /// </summary>
        public async Task CleanupQueueAsync(string modelName)
        {
            var primaryKeyDefinition = await _primaryKeyManager.GetPrimaryKeyDefinitionAsync(modelName) ?? throw new InvalidOperationException($"No PrimaryKeyDefinition found for '{modelName}'.");
            var primaryKeyColumnCount = primaryKeyDefinition.PrimaryKeyColumnsOfficeLine.Count;

            var command = ChangeRequestCommandBuilder.GetDeleteDuplicateOperationsCommand(modelName, primaryKeyColumnCount);
            command.CommandTimeout = 300;
            await StaticSqlHelper.ExecuteNonQueryAsync(DatabaseContext, command, false);
        }

        /// <summary>
        /// Changes each passed object in place to BulkWaiting, setting the operation, the bulkId
        /// and BulkOrder, which comes from the SortedList key. Then writes those four columns in
        /// one bulk update matched on Guid. Every element must be a ChangeRequestObject, or Cast
        /// throws InvalidCastException during ToList. Returns true only when the affected count
        /// equals the number of requests.
        /// </summary>
        public async Task<bool> MarkAsBulkAsync(string bulkId, CrudOperationType operationType, SortedList<int, IConnectivityChangeRequest> changeRequests)
        {
            foreach (var (order, add) in changeRequests)
            {
                var changeRequest = add;
                changeRequest.ProcessingState = ConnectivityProcessingState.BulkWaiting;
                changeRequest.OperationType = operationType;
                changeRequest.BulkOrder = order;
                changeRequest.BulkId = bulkId;
            }

            var bulkBuilder = QueryBuilderFactory.GetBulkBuilder<ChangeRequestObject>(TableNames.ChangeTrackingDefinition.TableChangeRequests, changeRequests.Values.Cast<ChangeRequestObject>().ToList());

            bulkBuilder.Update()
                .SetUpdateValues(x => x.ProcessingState)
                .SetUpdateValues(x => x.OperationType)
                .SetUpdateValues(x => x.BulkOrder)
                .SetUpdateValues(x => x.BulkId)
                .WhereList(x => x.Guid);

            var inserted = await ExecuteAsync(bulkBuilder);

            return inserted == changeRequests.Count;
        }

        /// <summary>
        /// Entries whose order key has no match in shopifyIds are left unchanged in the loop. They
        /// are still part of the bulk update list, so their current values are written and they
        /// count toward the comparison on the returned total.
        /// </summary>
        public async Task<bool> MarkAsBatchWaitingAsync(Guid batchUId, CrudOperationType operationType, SortedList<int, IConnectivityChangeRequest> changeRequests, SortedList<int, string> shopifyIds)
        {
            foreach (var (order, changeRequest) in changeRequests)
            {
                if (!shopifyIds.TryGetValue(order, out var shopifyId))
                {
                    continue;
                }

                // Sets CustomBatchWating, the operation, the Shopify id, the batch id and
                // BulkOrder on the in-memory object before the bulk update writes them.
                changeRequest.ProcessingState = ConnectivityProcessingState.CustomBatchWating;
                changeRequest.OperationType = operationType;
                changeRequest.ShopifyId = shopifyId;
                changeRequest.BatchUId = batchUId;
                changeRequest.BulkOrder = order;
            }

            var bulkBuilder = QueryBuilderFactory.GetBulkBuilder<ChangeRequestObject>(TableNames.ChangeTrackingDefinition.TableChangeRequests, changeRequests.Values.Cast<ChangeRequestObject>().ToList());

            bulkBuilder.Update()
                .SetUpdateValues(x => x.ProcessingState)
                .SetUpdateValues(x => x.OperationType)
                .SetUpdateValues(x => x.ShopifyId)
                .SetUpdateValues(x => x.BulkOrder)
                .SetUpdateValues(x => x.BatchUId)
                .WhereList(x => x.Guid);

            var inserted = await ExecuteAsync(bulkBuilder);

            return inserted == changeRequests.Count;
        }

        /// <summary>
        /// Same pattern as the batch method. The value found in operationIds becomes BulkId, and
        /// entries without a match are still included in the update list and in the count
        /// comparison.
        /// </summary>
        public async Task<bool> MarkAsProductOperationAsync(CrudOperationType operationType, SortedList<int, IConnectivityChangeRequest> changeRequests, SortedList<int, string> operationIds)
        {
            foreach (var (order, changeRequest) in changeRequests)
            {
                if (!operationIds.TryGetValue(order, out var bulkId))
                {
                    continue;
                }

                changeRequest.ProcessingState = ConnectivityProcessingState.ProductOperationWaiting;
                changeRequest.OperationType = operationType;
                changeRequest.BulkId = bulkId;
                changeRequest.BulkOrder = order;
            }

            var bulkBuilder = QueryBuilderFactory.GetBulkBuilder<ChangeRequestObject>(TableNames.ChangeTrackingDefinition.TableChangeRequests, changeRequests.Values.Cast<ChangeRequestObject>().ToList());

            bulkBuilder.Update()
                .SetUpdateValues(x => x.ProcessingState)
                .SetUpdateValues(x => x.OperationType)
                .SetUpdateValues(x => x.BulkId)
                .SetUpdateValues(x => x.BulkOrder)
                .WhereList(x => x.Guid);

            var inserted = await ExecuteAsync(bulkBuilder);

            return inserted == changeRequests.Count;
        }

        /// <summary>
        /// Selects every queue row in the given state and wraps each DataRow in a
        /// ChangeRequestObject. A null DataTable gives an empty array.
        /// </summary>
        public async Task<IConnectivityChangeRequest[]> GetPendingAsyncOperationsAsync(ConnectivityProcessingState waitingState)
        {
            var builder = QueryBuilderFactory.GetSqlBuilder<ChangeRequestObject>();
            builder.Select().From(TableNames.ChangeTrackingDefinition.TableChangeRequests).Where(x => x.ProcessingState, "=", waitingState);

            var result = new List<IConnectivityChangeRequest>();
            var dataTable = await GetDataTableAsync(builder);
            if (dataTable == null)
            { 
                return Array.Empty<IConnectivityChangeRequest>();
            }

            foreach (DataRow row in dataTable.Rows)
            {
                IConnectivityChangeRequest changeRequestObject = new ChangeRequestObject(row);
                result.Add(changeRequestObject);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Returns the first value of a count query over the shop's BulkWaiting rows, grouped by
        /// BulkId.
        /// </summary>
        public async Task<int> GetPendingBulkRequestsAsync(short shopId)
        {
            var selectCountOverSqlBuilder = QueryBuilderFactory.GetSqlBuilder<ChangeRequestObject>();
            selectCountOverSqlBuilder.SelectCountOver()
                .From(TableNames.ChangeTrackingDefinition.TableChangeRequests)
                .Where(x => x.ProcessingState,  ConnectivityProcessingState.BulkWaiting)
                .Where(x => x.ShopId, shopId)
                .GroupBy(x => x.BulkId);

            var pendingBulkRequests = await GetFirstResultAsync<int>(selectCountOverSqlBuilder);
            return pendingBulkRequests;
        }

        /// <summary>
        /// Appends an INSERT of queue rows taken from the temp table. The insert is guarded so it
        /// runs only when the temp table holds rows, and every inserted row gets state New.
        /// </summary>
        private static SqlQueryBuilder AddChangeRequestsInsert(SqlQueryBuilder selectBuilder, SynchronizedModel synchronizedModel, ICollection<string> officeLineKeyDefinition, string tempTableName)
        {
            var modelName = synchronizedModel.ClassName;
            var processingPriority = synchronizedModel.ProcessingPriority;
            var limit = synchronizedModel.RealTimeLimit;

            selectBuilder.AppendLine("IF ((SELECT COUNT(0) FROM " + tempTableName + ") > 0)");
            selectBuilder.AppendLine("BEGIN");

            // The count is computed once and reused by both CASE expressions. It counts every
            // temp-table row, including rows the NULL-key filter later excludes.
            selectBuilder.AppendLine("DECLARE @PendingChanges INT = (SELECT COUNT(0) FROM [" + tempTableName + "]);");
            // Example: with a limit of 100, 150 pending rows pick the mass-insert priority and
            // RealtimeLimitExceeded. Exactly 100 rows is not greater than the limit, so it picks
            // the real-time priority and PendingOperation.
            selectBuilder.AppendLine($"DECLARE @PriorityValue INT = (SELECT CASE WHEN @PendingChanges > {limit} THEN {processingPriority.MassInsertProcessingPriorityValue} ELSE {processingPriority.RealTimeProcessingPriorityValue} END);");
            selectBuilder.AppendLine($"DECLARE @ChangeRequestSource INT = (SELECT CASE WHEN @PendingChanges > {limit} THEN {(int)ChangeRequestSource.RealtimeLimitExceeded} ELSE {(int)ChangeRequestSource.PendingOperation} END);");

            // Add Insert 
            selectBuilder.AppendLine("");
            selectBuilder.AppendLine("INSERT INTO [dbo].[SC_ChangeRequests] (");
            selectBuilder.AppendLine("[ShopId],");
            selectBuilder.AppendLine("[ModelName],");
            // All ten Erp slots are always listed, whatever the number of key columns.
            selectBuilder.AppendLine("[Erp1], [Erp2], [Erp3], [Erp4], [Erp5], [Erp6], [Erp7], [Erp8], [Erp9], [Erp10],");
            selectBuilder.AppendLine("[ErpKeyColumns],");
            selectBuilder.AppendLine("[ProcessingPriority], [Source], [ProcessingState])");
            selectBuilder.AppendLine("SELECT");
            selectBuilder.AppendLine("[ShopId],");
            // Doubling single quotes keeps the model name a valid T-SQL string literal.
            selectBuilder.AppendLine($"'{modelName?.Replace("'", "''")}',");

            var keys = officeLineKeyDefinition.ToArray();

            // Fills slot i from the temp-table key column when one exists, otherwise with ''.
            // Example: two keys give Erp1 and Erp2 from columns, and Erp3 to Erp10 get ''.
            for (int i = 1; i <= 10; i++)
            {
                selectBuilder.AppendLine(keys.Length >= i ? $"[{keys[i - 1]}]," : "'',");
            }

            // Uses the same semicolon-joined format for ErpKeyColumns as
            // CreateChildChangeRequestAsync.
            selectBuilder.AppendLine($"'{string.Join(";", keys).Replace("'", "''")}',");
            selectBuilder.AppendLine($"@PriorityValue,");
            selectBuilder.AppendLine($"@ChangeRequestSource,");
            selectBuilder.AppendLine($"{(int)ConnectivityProcessingState.New}");
            selectBuilder.AppendLine($"FROM {tempTableName}");

            // Excludes rows where any key column is NULL. This includes every row AddMappedTables
            // flags 'D', since that flag is set exactly when the first key column is NULL.
            if (keys.Any())
            {
                selectBuilder.AppendLine("WHERE ");
                selectBuilder.AppendLine(string.Join(" AND ", keys.Select(x => "[" + x + "] IS NOT NULL")));
            }

            selectBuilder.AppendLine("END");

            return selectBuilder;
        }

        /// <summary>
        /// Selects an I/D flag, the ShopId and each key column from the view. The INNER JOIN
        /// repeats a view row once per shop with the same Mandant, so each such shop gets its own
        /// row.
        /// </summary>
        private static SqlQueryBuilder AddMappedTables(SqlQueryBuilder selectBuilder, ErpPrimaryKey erpPrimaryKey, string viewName)
        {
            var erpPrimaryKeyColumns = erpPrimaryKey.Keys;

            selectBuilder.AppendLine("SELECT CASE WHEN V.[" + erpPrimaryKeyColumns.FirstOrDefault() + "] IS NULL THEN 'D' ELSE 'I' END [operationtype],");
            selectBuilder.AppendLine("Shops.[ShopId],");
            selectBuilder.AppendLine(string.Join(", ", erpPrimaryKeyColumns.Select(x => "V." + x)));
            selectBuilder.AppendLine("FROM " + viewName + " V");

            // NOLOCK reads the shop configuration without waiting on locks held by other sessions.
            selectBuilder.AppendLine("INNER JOIN [dbo].[SC_Config_Shops] Shops (NOLOCK)")
                .AppendLine("ON Shops.Mandant = V.Mandant");

            // Adds the filter on the given key values, using alias V for the view's columns.
            selectBuilder.WhereParameter(erpPrimaryKey, "V");

            return selectBuilder;
        }
    }
}
