/*
 * Builds the SQL Server commands for change detection and the change-request queue: it reads and
 * updates per-model rows in SC_ChangeTracking, asks change-tracked tables whether relevant changes
 * exist, turns CHANGETABLE rows into SC_ChangeRequests entries, and maintains those entries.
 * Nearly every method returns an unexecuted SqlCommand with its parameters attached, and the
 * caller supplies the connection and runs it. GetInsertPendingOperationsCommandAsync builds one
 * batch: AddMappedTables writes one SELECT per mapped table, joined by UNION, into a temp table;
 * AddChangeMaskFilter and BuildChangeMaskExpression narrow the updates it keeps;
 * AddChangeRequestsInsert then copies the temp rows into SC_ChangeRequests.
 * ResolveDeclaredJoinColumns and EnsureJoinColumnIsUsable check the configured join keys first and
 * throw InvalidOperationException on bad configuration. The class keeps no state beyond its
 * constant SQL text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Const;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Database;

namespace VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.CommandBuilders
{
    internal class ChangeRequestCommandBuilder
    {
        /// <summary>
        /// CHANGE_TRACKING_CURRENT_VERSION() returns NULL when change tracking is not enabled on
        /// the database, so ISNULL turns that case into 0 rather than a NULL scalar.
        /// </summary>
        internal const string ChangeTrackingCurrentVersionCommand = "SELECT ISNULL(CHANGE_TRACKING_CURRENT_VERSION(), 0) AS CT_CurrentVersion";

        /// <summary>
        /// NULL versions count as 0 inside MIN, so a single model row without a recorded version
        /// pulls the whole result down to 0. On an empty SC_ChangeTracking table, MIN over no rows
        /// yields NULL.
        /// </summary>
        internal const string MinLastChangeTrackingVersionCommand = "SELECT MIN(ISNULL([LastChangeTrackingVersion], 0)) FROM [dbo].[SC_ChangeTracking]";

        /// <summary>
        /// Each returned row also carries the database's current version as
        /// CurrentTargetChangeTrackingVersion, so the tracking rows and the version snapshot come
        /// back in one round trip.
        /// </summary>
        private const string ChangeTrackingsCommand = "SELECT [ModelName], [LastChangeTrackingVersion], [TargetChangeTrackingVersion], [ProcessingState], [ProcessingDescription], [LastChangeDetectedAt], ISNULL(CHANGE_TRACKING_CURRENT_VERSION(), 0) [CurrentTargetChangeTrackingVersion] FROM [dbo].[SC_ChangeTracking]";

        /// <summary>
        /// Same columns as ChangeTrackingsCommand but filtered to one model, and without the
        /// current-version column.
        /// </summary>
        private const string ChangeTrackingByModelNameCommand = "SELECT [ModelName], [LastChangeTrackingVersion], [TargetChangeTrackingVersion], [ProcessingState], [ProcessingDescription], [LastChangeDetectedAt] FROM [dbo].[SC_ChangeTracking] WHERE [ModelName] = @ModelName";

        /// <summary>
        /// Yields the model name when a row exists and an empty result otherwise, so the caller can
        /// test for presence before calling InsertChangeTracking.
        /// </summary>
        private const string ChangeTrackingExistsCommand = @"SELECT [ModelName] FROM [dbo].[SC_ChangeTracking] WHERE       [ModelName] = @ModelName";

        /// <summary>
        /// A new row starts at the database's current version, so changes made before the model was
        /// registered fall outside its first CHANGETABLE window.
        /// </summary>
        private const string InsertChangeTrackingCommand = "INSERT INTO [dbo].[SC_ChangeTracking] (ModelName, LastChangeTrackingVersion, CreatedAt) VALUES (@ModelName, ISNULL(CHANGE_TRACKING_CURRENT_VERSION(), 0), @CreatedAt)";

        /// <summary>
        /// The UPDATE statements stamp ModifiedAt with the server clock (GETDATE()), whereas
        /// InsertChangeTracking sends CreatedAt from the client clock.
        /// </summary>
        private const string UpdateChangeTrackingProcessingStateCommand = "UPDATE [dbo].[SC_ChangeTracking] SET [ProcessingState] = @ProcessingState ,[ProcessingDescription] = @ProcessingDescription ,[ModifiedAt] = GETDATE() WHERE [ModelName] = @ModelName";

        private const string UpdateTargetChangeTrackingVersionCommand = "UPDATE [dbo].[SC_ChangeTracking] SET [TargetChangeTrackingVersion] = @TargetChangeTrackingVersion ,[ModifiedAt] = GETDATE() WHERE [ModelName] = @ModelName";

        private const string UpdateLastChangeTrackingVersionCommand = "UPDATE [dbo].[SC_ChangeTracking] SET [LastChangeTrackingVersion] = @LastChangeTrackingVersion ,[ModifiedAt] = GETDATE() WHERE [ModelName] = @ModelName";

        private const string UpdateLastChangeDetectedCommand = "UPDATE [dbo].[SC_ChangeTracking] SET [LastChangeDetectedAt] = @LastChangeDetectedAt ,[ModifiedAt] = GETDATE() WHERE [ModelName] = @ModelName";

        private static readonly string ChangeRequestsInsertSingleSelectParameters = @"
            SELECT 
		        @{0}ModelName,
                @{0}ShopId,
		        @{0}Erp1, @{0}Erp2, @{0}Erp3, @{0}Erp4, @{0}Erp5, @{0}Erp6, @{0}Erp7, @{0}Erp8, @{0}Erp9, @{0}Erp10, 
		        @{0}ErpKeyColumns,
		        @{0}ProcessingPriority, @{0}Source, @{0}ProcessingState
        ";

        /// <summary>
        /// {0} receives the per-object SELECT blocks joined by UNION. UNION removes identical rows,
        /// so two equal change requests in one batch end up as a single inserted row.
        /// </summary>
        private static readonly string ChangeRequestsInsertCommandText = @"INSERT INTO [dbo].[SC_ChangeRequests] (
                    [ModelName],
                    [ShopId],
                    [Erp1], [Erp2], [Erp3], [Erp4], [Erp5], [Erp6], [Erp7], [Erp8], [Erp9], [Erp10],
                    [ErpKeyColumns],
                    [ProcessingPriority], [Source], [ProcessingState])
	                {0}
               ;";

        /// <summary>
        /// Rewrites the scheduling fields of one request identified by its Guid; the interpolated
        /// string has no placeholders and is plain text.
        /// </summary>
        private static readonly string UpdateChangeRequestCommand = $" UPDATE [dbo].[SC_ChangeRequests] SET [Source] = @Source, [ProcessingState] = @ProcessingState, [ProcessingPriority] = @ProcessingPriority, [Retries] = @Retries, [NextAttemptAt] = @NextAttemptAt WHERE [Guid] = @Guid";

        private const string DeleteChangeRequestObjectCommand = "DELETE FROM [dbo].[SC_ChangeRequests] WHERE   [Guid] = @Guid";

        /// <summary>
        /// Returns a scalar query over the change window: changes newer than
        /// minLastChangeTrackingVersion (CHANGETABLE CHANGES excludes the given version itself) up
        /// to and including currentChangeTrackingVersion. A result above 0 means there is something
        /// to process. The timeout is 300 seconds because CHANGETABLE scans on large tables can be
        /// slow.
        /// </summary>
        internal static SqlCommand GetChangeTrackingSchedulerCommand(long currentChangeTrackingVersion, long minLastChangeTrackingVersion, string sourceTableName, IEnumerable<SourceMapping> sourceMappings)
        {
            StringBuilder commandBuilder = new StringBuilder();
            // Tables whose name starts with "SC_" in any casing are only counted; other tables are
            // checked column by column against the mapped columns.
            commandBuilder.Append(sourceTableName.StartsWith("SC_", StringComparison.InvariantCultureIgnoreCase)
                ? AddTrackedTable(sourceTableName,currentChangeTrackingVersion,minLastChangeTrackingVersion)
                : AddTrackedTableColumns(sourceTableName, sourceMappings, currentChangeTrackingVersion,
                    minLastChangeTrackingVersion));
            return new SqlCommand(commandBuilder.ToString()) { CommandTimeout = 300 };
        }

        /// <summary>
        /// For each change row this adds up one CHANGE_TRACKING_IS_COLUMN_IN_MASK term per mapping,
        /// then takes MAX over all rows. With two mappings where only the second column changed in
        /// some row, that row scores 0 + 1 = 1 and the result is 1. Each term resolves its column
        /// id through the mapping's own TableName, not through sourceTableName.
        /// </summary>
        private static string AddTrackedTableColumns(string sourceTableName, IEnumerable<SourceMapping> sourceMappings, long currentChangeTrackingVersion, long minLastChangeTrackingVersion)
        {
            var commandBuilder = new StringBuilder();
            var mappingArray = sourceMappings.ToArray();

            commandBuilder.AppendLine($@"SELECT");
            commandBuilder.AppendLine($"ISNULL(MAX(ISNULL(");
            for (int i = 0; i < mappingArray.Length; i++)
            {
                commandBuilder.AppendLine($"CHANGE_TRACKING_IS_COLUMN_IN_MASK(COLUMNPROPERTY(");
                commandBuilder.AppendLine($"OBJECT_ID('{mappingArray[i].TableName}'), '{mappingArray[i].ColumnName}', 'ColumnId')");
                commandBuilder.AppendLine($", ChangeTable.sys_change_columns)");

                // A "+" goes between terms only, so the last term closes the sum without a
                // trailing operator.
                if (i < mappingArray.Length - 1)
                {
                    commandBuilder.AppendLine("+");
                }
            }
            // The inner ISNULL maps a NULL row score to 0; the outer ISNULL covers an empty change
            // window, where MAX returns NULL, so the scalar is 0 rather than NULL.
            commandBuilder.AppendLine($", 0)), 0)");
            commandBuilder.AppendLine($"FROM CHANGETABLE(CHANGES {sourceTableName}, {minLastChangeTrackingVersion}) AS ChangeTable");
            commandBuilder.AppendLine($"WHERE SYS_CHANGE_VERSION <= {currentChangeTrackingVersion}");

            return commandBuilder.ToString();
        }

        /// <summary>
        /// For internal SC_ tables any change row in the window counts, whatever columns it
        /// touched, so the scalar is simply the number of change rows.
        /// </summary>
        private static string AddTrackedTable(string sourceTableName, long currentChangeTrackingVersion, long minLastChangeTrackingVersion)
        {
            var commandBuilder = new StringBuilder();

            commandBuilder.AppendLine("SELECT");
            commandBuilder.AppendLine("COUNT(0)");
            commandBuilder.AppendLine($"FROM CHANGETABLE(CHANGES {sourceTableName}, {minLastChangeTrackingVersion}) AS ChangeTable");
            commandBuilder.AppendLine($"WHERE SYS_CHANGE_VERSION <= {currentChangeTrackingVersion}");

            return commandBuilder.ToString();
        }

        internal static SqlCommand GetChangeTrackingsCommand()
        {
            var command = new SqlCommand(ChangeTrackingsCommand);

            return command;
        }

        internal static SqlCommand GetChangeTrackingCommand(string modelName)
        {
            var command = new SqlCommand(ChangeTrackingByModelNameCommand);
            // ModelName is a parameter here and not part of the command text; the same holds for
            // every ModelName filter in this class.
            command.Parameters.Add("@ModelName", System.Data.SqlDbType.VarChar).Value = ConversionHelper.ToString(modelName);

            return command;
        }

        internal static SqlCommand ChangeTrackingExists(string modelName)
        {
            var command = new SqlCommand(ChangeTrackingExistsCommand);
            command.Parameters.Add("@ModelName", System.Data.SqlDbType.VarChar).Value = ConversionHelper.ToString(modelName);

            return command;
        }

        internal static SqlCommand InsertChangeTracking(string modelName)
        {
            var command = new SqlCommand(InsertChangeTrackingCommand);
            command.Parameters.Add("@ModelName", System.Data.SqlDbType.VarChar).Value = ConversionHelper.ToString(modelName);
            // CreatedAt comes from the local clock of the process building the command, not from
            // the database server.
            command.Parameters.Add("@CreatedAt", System.Data.SqlDbType.DateTime2).Value = ConversionHelper.ToDateTime(DateTime.Now);

            return command;
        }

        internal static SqlCommand GetUpdateChangeTrackingProcessingStateCommand(string modelName, ConnectivityProcessingState state, string description)
        {
            var command = new SqlCommand(UpdateChangeTrackingProcessingStateCommand);
            // The enum state is stored as a smallint via ToInt16; the same conversion is used for
            // every ProcessingState parameter below.
            command.Parameters.Add("@ProcessingState", System.Data.SqlDbType.SmallInt).Value = DBConversionHelper.ToInt16(state);
            command.Parameters.Add("@ProcessingDescription", System.Data.SqlDbType.VarChar).Value = DBConversionHelper.ToString(description);
            command.Parameters.Add("@ModelName", System.Data.SqlDbType.VarChar).Value = DBConversionHelper.ToString(modelName);

            return command;
        }

        internal static SqlCommand GetUpdateTargetChangeTrackingCommand(string modelName, long targetChangeTrackingVersion)
        {
            var command = new SqlCommand(UpdateTargetChangeTrackingVersionCommand);
            command.Parameters.Add("@TargetChangeTrackingVersion", System.Data.SqlDbType.BigInt).Value = DBConversionHelper.ToInt64(targetChangeTrackingVersion);
            command.Parameters.Add("@ModelName", System.Data.SqlDbType.VarChar).Value = DBConversionHelper.ToString(modelName);

            return command;
        }

        internal static SqlCommand GetUpdateLastChangeTrackingCommand(string modelName, long lastChangeTrackingVersion)
        {
            var command = new SqlCommand(UpdateLastChangeTrackingVersionCommand);
            command.Parameters.Add("@LastChangeTrackingVersion", System.Data.SqlDbType.BigInt).Value = DBConversionHelper.ToInt64(lastChangeTrackingVersion);
            command.Parameters.Add("@ModelName", System.Data.SqlDbType.VarChar).Value = DBConversionHelper.ToString(modelName);

            return command;
        }

        internal static SqlCommand GetUpdateLastChangeDetectedCommand(string modelName, DateTime lastChangeDetectedAt)
        {
            var command = new SqlCommand(UpdateLastChangeDetectedCommand);
            command.Parameters.Add("@LastChangeDetectedAt", System.Data.SqlDbType.DateTime2).Value = DBConversionHelper.ToDateTime(lastChangeDetectedAt);
            command.Parameters.Add("@ModelName", System.Data.SqlDbType.VarChar).Value = DBConversionHelper.ToString(modelName);

            return command;
        }

        internal static Task<SqlCommand> GetInsertPendingOperationsCommandAsync(SynchronizedModel synchronizedModel, ChangeTracking changeTracking, bool deleteOperations, IEnumerable<ITable> mappedTables, string viewName, ICollection<string> officeLineKeyDefinition)
        {
            var commandText = new StringBuilder();
            var mappedTablesArray = mappedTables.ToArray();
            var modelName = synchronizedModel.ClassName;
            var targetChangeTrackingVersion = changeTracking.TargetChangeTrackingVersion;
            var lastChangeTrackingVersion = changeTracking.LastChangeTrackingVersion;
            // The temp table name joins the model name and the target version; model "Item" with
            // target 1200 gives #PendingOperationsItem1200. Being a local # table, it lives only
            // in the executing session.
            var tempTableName = "#PendingOperations" + modelName + targetChangeTrackingVersion;
            // SELECT INTO creates the temp table from the union's column shape: operationtype,
            // ShopId, then one column per ERP key column.
            commandText.AppendLine($"SELECT * INTO {tempTableName} FROM (");
            commandText.Append(AddMappedTables(mappedTablesArray, modelName, officeLineKeyDefinition, viewName, synchronizedModel.CompleteSourceMappings,deleteOperations));
            commandText.AppendLine(") AS Result");
            // In delete mode only rows whose view row is missing, marked 'D' by AddMappedTables,
            // are kept.
            if (deleteOperations)
            {
                commandText.AppendLine("WHERE [operationtype] = 'D'");
            }
            commandText.AppendLine();
            commandText.Append(AddChangeRequestsInsert(synchronizedModel, officeLineKeyDefinition, tempTableName));
            commandText.AppendLine();
            // The temp table is dropped at the end of the same batch so the next run in the
            // session can recreate a table with that name.
            commandText.AppendLine($"DROP TABLE {tempTableName}");

            SqlCommand command = new SqlCommand() { CommandText = commandText.ToString() };
            command.Parameters.Add("@Last_Sync_Version", SqlDbType.BigInt).Value = ConversionHelper.ToInt64(lastChangeTrackingVersion);
            command.Parameters.Add("@Target_Sync_Version", SqlDbType.BigInt).Value = ConversionHelper.ToInt64(targetChangeTrackingVersion);
            return Task.FromResult(command);
        }

        /// <summary>
        /// Ermittelt die deklarierten Join-Spalten des ersten Mappings dieser Quelltabelle, das welche angibt,
        /// und prueft jede davon eigenstaendig: Namen, Zugehoerigkeit zum ERP-Key und Lesbarkeit der
        /// Quellspalte aus CHANGETABLE.
        /// </summary>
        private static IReadOnlyList<JoinKeyColumn> ResolveDeclaredJoinColumns(IEnumerable<SourceMapping> sourceMappings, ITable table, ICollection<string> officeLineKeyDefinition)
        {
            // Only mappings of this table (case-insensitive name match) are considered, and the
            // first one whose GetJoinKeyColumns returns entries wins; entries on later mappings
            // are ignored. When none declares any, the result is empty and AddMappedTables falls
            // back to the primary key.
            var declaredJoinColumns = sourceMappings
                    .Where(x => x.TableName.Equals(table.Name, StringComparison.OrdinalIgnoreCase))
                    .Select(x => x.GetJoinKeyColumns())
                    .FirstOrDefault(x => x.Count > 0)
                ?? Array.Empty<JoinKeyColumn>();

            // Each entry is checked before the ambiguity test, so an incomplete or unknown entry
            // is reported ahead of a duplicate.
            foreach (var column in declaredJoinColumns)
            {
                EnsureJoinColumnIsUsable(column, table, officeLineKeyDefinition);
            }

            // Jede Modellspalte darf nur auf genau eine Quellspalte zeigen.
            var ambiguousProjection = declaredJoinColumns
                .GroupBy(x => x.ModelColumn, StringComparer.OrdinalIgnoreCase)
                .FirstOrDefault(x => x.Count() > 1);

            // Example: two entries both naming model column ItemCode, one reading source column A
            // and one reading B, throw here with 'A', 'B' in the message. Without this check,
            // ToDictionary in AddMappedTables would fail on the duplicate key with a less specific
            // ArgumentException.
            if (ambiguousProjection != null)
            {
                throw new InvalidOperationException($"The join key declared for the change source '{table.Name}' maps the column " +
                    $"'{ambiguousProjection.Key}' to more than one source column " +
                    $"({string.Join(", ", ambiguousProjection.Select(x => $"'{x.SourceColumn}'"))}). Correct the column " +
                    "AdditionalPrimaryKeyOfficeLine in SC_Config_SingleSourceMappings.");
            }

            return declaredJoinColumns;
        }

        /// <summary>
        /// Prueft eine zusammengesetzt deklarierte Join-Spalte eigenstaendig: Beide Namen gesetzt, der
        /// Modellname Teil der ERP-Key-Definition, die Quellspalte aber auf die Primaerschluessel-Spalten
        /// der Aenderungstabelle begrenzt.
        /// </summary>
        private static void EnsureJoinColumnIsUsable(JoinKeyColumn column, ITable table, ICollection<string> officeLineKeyDefinition)
        {
            // Runs three checks in order and throws at the first failure: both names must be
            // present, the model column must be part of the ERP key, and the source column must be
            // a primary-key column of the table.
            if (string.IsNullOrWhiteSpace(column.ModelColumn) || string.IsNullOrWhiteSpace(column.SourceColumn))
            {
                throw new InvalidOperationException($"The join key declared for the change source '{table.Name}' contains the incomplete entry " +
                    $"'{column}'. Each entry names either one column or the pair 'modelcolumn=sourcecolumn'. Correct " +
                    "the column AdditionalPrimaryKeyOfficeLine in SC_Config_SingleSourceMappings.");
            }

            // Contains uses whatever comparer the passed collection has, so case sensitivity here
            // depends on the caller's collection and not on this method.
            if (!officeLineKeyDefinition.Contains(column.ModelColumn))
            {
                throw new InvalidOperationException($"The join key declared for the change source '{table.Name}' names the column " +
                    $"'{column.ModelColumn}', which is not part of the ERP key of the model " +
                    $"('{string.Join(";", officeLineKeyDefinition)}'). Correct the column " +
                    "AdditionalPrimaryKeyOfficeLine in SC_Config_SingleSourceMappings.");
            }

            // CHANGETABLE(CHANGES ...) only returns the tracked table's primary-key columns, so a
            // join column read as CT.[...] must be one of them; the match ignores case.
            if (table.PrimaryKey.Any(x => x.NameInvariant.Equals(column.SourceColumn, StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }

            throw new InvalidOperationException($"The join key declared for the change source '{table.Name}' reads the column '{column.SourceColumn}' " +
                $"from CHANGETABLE, which offers only the table's primary key " +
                $"('{string.Join(";", table.PrimaryKey.Select(x => x.NameInvariant))}'). Correct the column " +
                "AdditionalPrimaryKeyOfficeLine in SC_Config_SingleSourceMappings.");
        }

        /// <summary>
        /// Produces one SELECT per mapped table, each turning that table's change rows into rows of
        /// operation type, shop and ERP key values. The key values are read through the view
        /// viewName joined on the table's join columns. The SELECTs are chained with UNION.
        /// </summary>
        private static string AddMappedTables(IEnumerable<ITable> mappedTables, string modelName, ICollection<string> officeLineKeyDefinition, string viewName, IEnumerable<SourceMapping> sourceMappings, bool deleteOperations)
        {
            StringBuilder commandText = new StringBuilder();
            var mappedTablesArray = mappedTables.ToArray();
            var mappingsArray = sourceMappings.ToArray();

            for (int i = 0; i < mappedTablesArray.Length; i++)
            {
                string tableName = mappedTablesArray[i].Name;
                // Die zusammengesetzt deklarierten Join-Spalten der Modellquellen haben Vorrang vor dem reinen
                // Primaerschluessel der Tabelle; eine zusammengesetzt deklarierte Spalte wird auf ihre
                // Zuverlaessigkeit hin geprueft.
                var declaredJoinColumns = ResolveDeclaredJoinColumns(mappingsArray, mappedTablesArray[i], officeLineKeyDefinition);
                IReadOnlyList<JoinKeyColumn> joinColumns;

                // Declared join columns take precedence over the fallback; they may map a model
                // column to a source column of a different name.
                if (declaredJoinColumns.Count > 0)
                {
                    joinColumns = declaredJoinColumns;
                }
                else
                {
                    // Fallback: the primary-key columns that are also ERP key columns, with the
                    // same name on both sides. With primary key (Mandant, ItemCode, LineNo) and
                    // ERP key (Mandant, ItemCode), the join uses Mandant and ItemCode.
                    joinColumns = mappedTablesArray[i].PrimaryKey
                        .Where(x => officeLineKeyDefinition.Contains(x.NameInvariant))
                        .Select(x => new JoinKeyColumn(x.NameInvariant, x.NameInvariant))
                        .ToList();
                }

                // Indexes join columns by model column, ignoring case, for the per-key lookups
                // below; ResolveDeclaredJoinColumns has already ruled out duplicate model columns.
                var joinColumnsByModelColumn = joinColumns.ToDictionary(x => x.ModelColumn, StringComparer.OrdinalIgnoreCase);

                // After the LEFT JOIN, a NULL in the first ERP key column of the view means the
                // source row no longer has a view row, so it is marked 'D'. Every other change,
                // inserts and updates alike, is marked 'I'.
                commandText.AppendLine($"SELECT CASE WHEN V.[{officeLineKeyDefinition.FirstOrDefault()}] IS NULL THEN 'D' ELSE 'I' END [operationtype],");
                commandText.AppendLine($"Shops.[ShopId], ");
                // Key columns that are join columns fall back to the change table's value, so
                // deleted rows still carry them. Other key columns come only from the view and are
                // NULL for deleted rows. With ERP key (Mandant, ItemCode, Warehouse) joined on
                // Mandant and ItemCode, a deleted row gets Warehouse NULL and is later dropped by
                // the IS NOT NULL filter in AddChangeRequestsInsert.
                commandText.AppendLine($"{String.Join(", ", officeLineKeyDefinition.Select(x => joinColumnsByModelColumn.TryGetValue(x, out var joinColumn) ? $" ISNULL(V.[{x}], CT.[{joinColumn.SourceColumn}]) [{x}]" : $"V.[{x}] [{x}]"))}");
                commandText.AppendLine($"FROM CHANGETABLE(CHANGES {tableName}, @Last_Sync_Version) AS CT");
                // LEFT JOIN keeps change rows that have no matching view row; this is what makes
                // deletes detectable at all.
                commandText.AppendLine($"LEFT JOIN {viewName} V");
                commandText.AppendLine($"ON {String.Join(" AND ", joinColumns.Select(x => $"V.[{x.ModelColumn}] = CT.[{x.SourceColumn}]"))}");
                // A deleted source row has no view row, so its Mandant comes from the change table.
                commandText.AppendLine("INNER JOIN [dbo].[SC_Config_Shops] Shops (NOLOCK)").AppendLine(joinColumnsByModelColumn.TryGetValue("mandant", out var mandantColumn) ? $"ON Shops.Mandant = ISNULL(V.Mandant, CT.[{mandantColumn.SourceColumn}])" : "ON Shops.Mandant = V.Mandant");

                // Mappings of the current table only, matched by name ignoring case; they drive
                // both the silent-column join and the column mask filter.
                var sourceTableMappings = mappingsArray.Where(x => x.TableName.Equals(tableName, StringComparison.OrdinalIgnoreCase)).ToArray();
                // A mapping with IsUpdateRelevant false marks a column whose change alone should
                // not cause a request for records that are already synchronized.
                var hasSilentUpdateColumn = sourceTableMappings.Any(x => !x.IsUpdateRelevant);

                if (hasSilentUpdateColumn)
                {
                    var primaryKeysTable = TableNames.SyncTables.GetPrimaryKeysTableName(modelName);
                    // The primary-keys table for the model is joined per shop and on every ERP key
                    // column against the view, so AddChangeMaskFilter can see through
                    // PK.[ShopifyId] whether the record was already synchronized.
                    commandText.AppendLine($"LEFT JOIN {primaryKeysTable} PK (NOLOCK)").AppendLine($"ON PK.[ShopId] = Shops.[ShopId] AND {String.Join(" AND ", officeLineKeyDefinition.Select(x => $"PK.[{x}] = V.[{x}]"))}");
                }

                // Together with CHANGETABLE's exclusive lower bound, this limits the rows to
                // versions above @Last_Sync_Version up to and including @Target_Sync_Version.
                commandText.AppendLine("WHERE SYS_CHANGE_VERSION <= @Target_Sync_Version");

                // Column-level filtering applies only to non-SC_ tables, outside delete runs, and
                // only when the table has mappings; otherwise every change row in the window
                // passes.
                if (IsCheckAtColumnLevelNecessary(tableName, deleteOperations) && sourceTableMappings.Length != 0)
                {
                    commandText.Append(AddChangeMaskFilter(tableName, sourceTableMappings, hasSilentUpdateColumn));
                }                

                // UNION between the per-table SELECTs also removes duplicates, so a record changed
                // in two source tables yields one row when operation type, shop and keys are
                // equal.
                if (i < mappedTablesArray.Length - 1)
                {
                    commandText.AppendLine("UNION");
                }                
            }

            return commandText.ToString();
        }

        /// <summary>
        /// Without silent columns, a row passes only if an update-relevant column is in its change
        /// mask. With silent columns, a row passes if it is not an update, or has no synchronized
        /// PK.[ShopifyId], or changed an update-relevant column. An update that touched only silent
        /// columns of an already synchronized record is therefore dropped.
        /// </summary>
        private static string AddChangeMaskFilter(string tableName,SourceMapping[] sourceTableMappings, bool hasSilentUpdateColumn)
        {
            var updateRelevantMappings = sourceTableMappings.Where(x => x.IsUpdateRelevant).ToArray();


            if (!hasSilentUpdateColumn)
            {
                // Returns either nothing or a single AND clause, so the WHERE built in
                // AddMappedTables stays valid.
                return updateRelevantMappings.Length == 0
                    ? string.Empty
                    : "AND " + BuildChangeMaskExpression(tableName, updateRelevantMappings);
            }
            
            var commandText = new StringBuilder();
            commandText.AppendLine("AND (");
            commandText.AppendLine("CT.SYS_CHANGE_OPERATION <> 'U'");
            commandText.AppendLine("OR PK.[ShopifyId] IS NULL");
            if (updateRelevantMappings.Length != 0)
            {
                commandText.AppendLine($"OR {BuildChangeMaskExpression(tableName, updateRelevantMappings)}");
            }
            commandText.AppendLine(")");

            return commandText.ToString();
        }
        
        /// <summary>
        /// Sums one 0/1 mask test per mapping and compares the sum with 0. With three mappings
        /// where only the third column changed, the sum is 0 + 0 + 1 = 1 and the row passes. Column
        /// ids are resolved against tableName, not against each mapping's TableName.
        /// </summary>
        private static string BuildChangeMaskExpression(string tableName, SourceMapping[] mappings)
        {
            var commandText = new StringBuilder();
            commandText.AppendLine("(");
            for (int i = 0; i < mappings.Length; i++)
            {
                commandText.AppendLine($"CHANGE_TRACKING_IS_COLUMN_IN_MASK(COLUMNPROPERTY(");
                commandText.AppendLine($"OBJECT_ID('{tableName}'), '{mappings[i].ColumnName}', 'ColumnId')");
                commandText.AppendLine($", CT.sys_change_columns)");

                if (i < mappings.Length - 1)
                {
                    commandText.AppendLine("+");
                }
            }
            commandText.AppendLine(") > 0");
            return commandText.ToString();
        }

        /// <summary>
        /// Emits a guarded INSERT ... SELECT from the temp table into SC_ChangeRequests; nothing is
        /// inserted when the temp table is empty.
        /// </summary>
        private static string AddChangeRequestsInsert(SynchronizedModel synchronizedModel, ICollection<string> officeLineKeyDefinition, string tempTableName)
        {
            var modelName = synchronizedModel.ClassName;
            var realTimeProcessingPriority = synchronizedModel.ProcessingPriority;
            var realTimeLimit = synchronizedModel.RealTimeLimit;
            var commandText = new StringBuilder();
            commandText.AppendLine($@"IF ((SELECT COUNT(0) FROM {tempTableName}) > 0)");
            commandText.AppendLine("BEGIN");
            // @PendingChanges counts every temp row, including rows the IS NOT NULL filter below
            // drops later.
            commandText.AppendLine($"DECLARE @PendingChanges INT = (SELECT COUNT(0) FROM [{tempTableName}]);");
            // More than RealTimeLimit pending rows selects the mass-insert priority, otherwise the
            // real-time one. With a limit of 100, 150 rows take MassInsertProcessingPriorityValue,
            // while exactly 100 rows still take RealTimeProcessingPriorityValue because the
            // comparison is strict. The values are placed into the SQL as literals.
            commandText.AppendLine($@"DECLARE @PriorityValue INT = (SELECT CASE WHEN @PendingChanges > {realTimeLimit} THEN {realTimeProcessingPriority.MassInsertProcessingPriorityValue} ELSE {realTimeProcessingPriority.RealTimeProcessingPriorityValue} END);");
            // The source value switches on the same threshold as the priority, giving 20 above the
            // limit and 30 otherwise.
            commandText.AppendLine($@"DECLARE @ChangeRequestSource INT = (SELECT CASE WHEN @PendingChanges > {realTimeLimit} THEN {20} ELSE {30} END);");
            commandText.AppendLine();
            commandText.AppendLine("INSERT INTO [dbo].[SC_ChangeRequests] (");
            commandText.AppendLine("[ShopId],");
            commandText.AppendLine($"[ModelName],");
            commandText.AppendLine($"[Erp1], [Erp2], [Erp3], [Erp4], [Erp5], [Erp6], [Erp7], [Erp8], [Erp9], [Erp10],");
            commandText.AppendLine($"[ErpKeyColumns],");
            commandText.AppendLine("[ProcessingPriority], [Source], [ProcessingState])");
            commandText.AppendLine("SELECT");
            commandText.AppendLine($"[ShopId],");
            commandText.AppendLine($@"'{modelName}',");
            var keys = officeLineKeyDefinition.ToArray();
            // Fills Erp1 to Erp10 in key order and writes '' into unused slots. With keys
            // (Mandant, ItemCode), Erp1 is [Mandant], Erp2 is [ItemCode] and Erp3 to Erp10 are ''.
            // A key past the tenth gets no Erp column but still appears in ErpKeyColumns.
            for (int i = 1; i <= 10; i++)
            {
                commandText.AppendLine(keys.Length >= i ? "[" + keys[i - 1] + "]," : "'',");
            }
            // ErpKeyColumns lists all key names joined by ';', for example 'Mandant;ItemCode'.
            commandText.AppendLine($@"'{String.Join(";", keys)}',");
            commandText.AppendLine("@PriorityValue,");
            commandText.AppendLine($@"@ChangeRequestSource,");
            commandText.AppendLine($@"{(int)ConnectivityProcessingState.New}");
            commandText.AppendLine($"FROM {tempTableName}");
            // Rows with any NULL key value are skipped, which removes deleted records whose key
            // could not be recovered from the change table.
            if (keys.Any())
            {
                commandText.AppendLine("WHERE ");
                commandText.AppendLine($"{string.Join(" AND ", keys.Select(x => "[" + x + "] IS NOT NULL"))}");
            }
            commandText.AppendLine("END");
            return commandText.ToString();
        }

        internal static SqlCommand GetResetStuckOperationsCommand(
            ConnectivityProcessingState stuckState,
            ConnectivityProcessingState resetState)
        {
            var commandText = new StringBuilder();
            commandText.AppendLine("UPDATE [dbo].[SC_ChangeRequests]");
            commandText.AppendLine("SET [ProcessingState] = @ResetState");
            commandText.AppendLine("WHERE [ProcessingState] = @StuckState;");
            commandText.AppendLine();
            commandText.AppendLine("SELECT @@ROWCOUNT;");

            var command = new SqlCommand() { CommandText = commandText.ToString() };
            command.Parameters.Add("@ResetState", SqlDbType.SmallInt).Value = Core.Sdk.Helpers.DBConversionHelper.ToInt16(resetState);
            command.Parameters.Add("@StuckState", SqlDbType.SmallInt).Value = Core.Sdk.Helpers.DBConversionHelper.ToInt16(stuckState);
            return command;
        }

        internal static SqlCommand GetDiscardCommand(IReadOnlyCollection<Guid> changeRequestGuids)
        {
            var guidArray = changeRequestGuids.ToArray();
            // Generates one parameter name per Guid (@Guid0, @Guid1, ...) so the IN list is fully
            // parameterized. SQL Server accepts at most 2100 parameters per command, which bounds
            // how many Guids one call can take.
            var parameterNames = guidArray.Select((_, i) => $"@Guid{i}").ToArray();

            var commandText = new StringBuilder();
            commandText.AppendLine("DELETE FROM [dbo].[SC_ChangeRequests]");
            commandText.AppendLine($"WHERE [Guid] IN ({string.Join(", ", parameterNames)});");
            commandText.AppendLine();
            commandText.AppendLine("SELECT @@ROWCOUNT;");

            var command = new SqlCommand() { CommandText = commandText.ToString() };
            for (var i = 0; i < guidArray.Length; i++)
            {
                command.Parameters.Add(parameterNames[i], SqlDbType.UniqueIdentifier).Value = guidArray[i];
            }
            return command;
        }

        /// <summary>
        /// Parks the given requests on <see cref="ConnectivityProcessingState.WaitingForParent"/>,
        /// documenting the parent model they wait for.
        /// They are released again by <see cref="GetReleaseWaitersCommand"/>.
        /// </summary>
        internal static SqlCommand GetParkWaitersCommand(IReadOnlyCollection<Guid> changeRequestGuids, string parentModelName)
        {
            // Uses the same per-Guid parameter scheme as GetDiscardCommand, plus @State and
            // @ParentModel. Unlike the reset, discard and release commands, it returns no row
            // count.
            var guidArray = changeRequestGuids.ToArray();
            var parameterNames = guidArray.Select((_, i) => $"@Guid{i}").ToArray();

            var commandText = new StringBuilder();
            commandText.AppendLine("UPDATE [dbo].[SC_ChangeRequests]");
            commandText.AppendLine("SET [ProcessingState] = @State, [WaitingForParentModel] = @ParentModel");
            commandText.AppendLine($"WHERE [Guid] IN ({string.Join(", ", parameterNames)})");

            var command = new SqlCommand() { CommandText = commandText.ToString() };
            command.Parameters.Add("@State", SqlDbType.SmallInt).Value =
                Core.Sdk.Helpers.DBConversionHelper.ToInt16(ConnectivityProcessingState.WaitingForParent);
            command.Parameters.Add("@ParentModel", SqlDbType.VarChar).Value =
                Core.Sdk.Helpers.DBConversionHelper.ToString(parentModelName);
            for (var i = 0; i < guidArray.Length; i++)
            {
                command.Parameters.Add(parameterNames[i], SqlDbType.UniqueIdentifier).Value = guidArray[i];
            }
            return command;
        }

        /// <summary>
        /// Releases all waiters of a given parent model in a shop to the plain
        /// <see cref="ConnectivityProcessingState.New"/> and resets their retries.
        /// </summary>
        internal static SqlCommand GetReleaseWaitersCommand(short shopId, string parentModelName)
        {
            var commandText = new StringBuilder();
            commandText.AppendLine("UPDATE [dbo].[SC_ChangeRequests]");
            // Clearing Retries and NextAttemptAt lets released requests be picked up again at once
            // instead of waiting on earlier backoff values.
            commandText.AppendLine("SET [ProcessingState] = @NewState, [WaitingForParentModel] = NULL, [Retries] = 0, [NextAttemptAt] = NULL");
            commandText.AppendLine("WHERE [ProcessingState] = @WaitingState");
            commandText.AppendLine("    AND [WaitingForParentModel] = @ParentModel");
            commandText.AppendLine("    AND [ShopId] = @ShopId;");
            commandText.AppendLine();
            commandText.AppendLine("SELECT @@ROWCOUNT;");

            var command = new SqlCommand() { CommandText = commandText.ToString() };
            command.Parameters.Add("@NewState", SqlDbType.SmallInt).Value =
                Core.Sdk.Helpers.DBConversionHelper.ToInt16(ConnectivityProcessingState.New);
            command.Parameters.Add("@WaitingState", SqlDbType.SmallInt).Value =
                Core.Sdk.Helpers.DBConversionHelper.ToInt16(ConnectivityProcessingState.WaitingForParent);
            command.Parameters.Add("@ParentModel", SqlDbType.VarChar).Value =
                Core.Sdk.Helpers.DBConversionHelper.ToString(parentModelName);
            // Only waiters of this one shop are released, even when the same parent model has
            // waiters in other shops.
            command.Parameters.Add("@ShopId", SqlDbType.SmallInt).Value = shopId;
            return command;
        }

        /// <summary>
        /// Deletes duplicate SC_ChangeRequests entries for the same model and ERP key combination.
        /// Entries not in error state are preferred, then the one with the highest processing state.
        /// </summary>
        internal static SqlCommand GetDeleteDuplicateOperationsCommand(string modelName, int keyColumnCount)
        {
            // Build the PARTITION BY clause from the actual configured key columns
            var partitionColumns = new StringBuilder();
            // Lists Erp1 to ErpN with commas between them; keyColumnCount 3 gives [Erp1], [Erp2],
            // [Erp3]. The count must match the number of ERP key columns of the model so that
            // equal keys fall into the same partition.
            for (var i = 1; i <= keyColumnCount; i++)
            {
                partitionColumns.AppendLine(keyColumnCount > i ? $"[Erp{i}]," : $"[Erp{i}]");
            }

            var commandText = new StringBuilder();
            commandText.AppendLine("WITH duplicates AS (");
            commandText.AppendLine("  SELECT *,");
            commandText.AppendLine("      ROW_NUMBER() OVER (");
            commandText.AppendLine("          PARTITION BY [ShopId],");
            commandText.Append(partitionColumns);
            // Keep the best candidate per key: entries in error state last, then the most advanced one,
            // then by processing priority, then the oldest.
            commandText.AppendLine("          ORDER BY");
            // Within a partition, row 1 is the survivor. Rows not in error state sort first; then
            // a higher ProcessingState beats a lower one; then the lower ProcessingPriority value;
            // then the earlier CreatedAt.
            commandText.AppendLine("              CASE WHEN [ProcessingState] = @ErrorState THEN 1 ELSE 0 END,");
            commandText.AppendLine("              [ProcessingState] DESC,");
            commandText.AppendLine("              [ProcessingPriority],");
            commandText.AppendLine("              [CreatedAt]");
            commandText.AppendLine("      ) row_num");
            commandText.AppendLine("  FROM [dbo].[SC_ChangeRequests]");
            commandText.AppendLine("  WHERE [ModelName] = @ModelName");
            // Only rows numerically below SynchronizationCompleted take part in the numbering, so
            // completed rows are never counted as duplicates.
            commandText.AppendLine("      AND [ProcessingState] < @State");
            commandText.AppendLine(")");
            commandText.AppendLine();
            // Deleting from a CTE that selects from a single table deletes the underlying
            // SC_ChangeRequests rows; every row numbered above 1 is removed.
            commandText.AppendLine("DELETE FROM duplicates");
            commandText.AppendLine("WHERE row_num > 1");
            commandText.AppendLine("AND [ProcessingState] < @State");

            var command = new SqlCommand() { CommandText = commandText.ToString() };
            command.Parameters.Add("@ModelName", SqlDbType.VarChar).Value = Core.Sdk.Helpers.DBConversionHelper.ToString(modelName);
            command.Parameters.Add("@State", SqlDbType.SmallInt).Value =
                Core.Sdk.Helpers.DBConversionHelper.ToInt16(ConnectivityProcessingState.SynchronizationCompleted);
            command.Parameters.Add("@ErrorState", SqlDbType.SmallInt).Value =
                Core.Sdk.Helpers.DBConversionHelper.ToInt16(ConnectivityProcessingState.SynchronizationCompleteError);
            return command;
        }

        /// <summary>
        /// Returns false for SC_ tables and for delete runs, where AddMappedTables then adds no
        /// column mask filter; every other table is checked column by column.
        /// </summary>
        private static bool IsCheckAtColumnLevelNecessary(string tableName, bool deleteOpertions)
        {
            if (tableName.StartsWith("SC_",StringComparison.InvariantCultureIgnoreCase))
            {
                // Interne SC_Tabellen benötigen bspw. keinen Check der SYS-Columns
                return false;
            }

            if (deleteOpertions)
            {
                return false; // Bei Delete-Operations noetigen wir keinen Check der SYS-Columns
            }

            return true;
        }

        /// <summary>
        /// Splits the objects into INSERT commands of at most 50 rows each; an empty list returns
        /// an empty command list. 120 objects give ceil(120 / 50) = 3 commands with 50, 50 and 20
        /// rows. Each object adds 16 parameters, so a full command carries 800.
        /// </summary>
        internal static List<SqlCommand> GetChangeRequestInsertCommand(IList<ChangeRequestObject> changeRequestObjects)
        {
            var commandList = new List<SqlCommand>();

            if (!changeRequestObjects.Any())
            {
                return commandList;
            }

            const int ObjectsPerSqlCommand = 50; // INSERT-Operationen jeweils auf 50 ChangeRequestObjects beschraenken

            var repetitions = 0;
            for (int i = Math.Max((int)Math.Ceiling((decimal)changeRequestObjects.Count / (decimal)ObjectsPerSqlCommand), 1); repetitions < i; repetitions++)
            {
                var parameterSelectCommandParts = new List<string>();
                
                // Prefixes use the global index, so the second command holds P50 to P99; this loop
                // and the parameter loop below walk the same range, keeping SELECT blocks and
                // parameters paired.
                for (int j= repetitions * ObjectsPerSqlCommand; j <  Math.Min((repetitions * ObjectsPerSqlCommand) + ObjectsPerSqlCommand, changeRequestObjects.Count); j++)
                {
                    var parameterPrefix = "P" + j.ToString();
                    parameterSelectCommandParts.Add(string.Format(ChangeRequestsInsertSingleSelectParameters, parameterPrefix));
                }

                var insertCommand = new SqlCommand(string.Format(ChangeRequestsInsertCommandText, string.Join("\nUNION\n", parameterSelectCommandParts)));
                for (int k = repetitions * ObjectsPerSqlCommand; k < Math.Min((repetitions * ObjectsPerSqlCommand) + ObjectsPerSqlCommand, changeRequestObjects.Count); k++)
                {
                    AddChangeRequestObjectAsParameters(insertCommand, changeRequestObjects[k], "P" + k.ToString());
                }

                commandList.Add(insertCommand);
            }

            return commandList;
        }

        /// <summary>
        /// Adds the 16 parameters one object needs in ChangeRequestsInsertSingleSelectParameters,
        /// all named with the same prefix.
        /// </summary>
        private static void AddChangeRequestObjectAsParameters(SqlCommand command, ChangeRequestObject changeRequest, string parameterPrefix = "")
        {
            command.Parameters.Add("@" + parameterPrefix + "ModelName", SqlDbType.VarChar).Value = DBConversionHelper.ToString(changeRequest.ModelName);
            command.Parameters.Add("@" + parameterPrefix + "ShopId", SqlDbType.SmallInt).Value = changeRequest.ShopId;
            command.Parameters.Add(parameterPrefix + "ProcessingPriority", SqlDbType.Int).Value = DBConversionHelper.ToInt32(changeRequest.ProcessingPriority);
            command.Parameters.Add(parameterPrefix + "Source", SqlDbType.Int).Value = DBConversionHelper.ToInt32(changeRequest.Source);
            command.Parameters.Add(parameterPrefix + "ProcessingState", SqlDbType.SmallInt).Value = DBConversionHelper.ToInt16(changeRequest.ProcessingState);

            // The key pairs fill Erp1 to Erp10 in their enumeration order; a slot whose pair has a
            // null Value gets an empty string. ErpKeyColumns lists every key name joined by ';',
            // including names past the tenth.
            if (changeRequest.ErpPrimaryKeyValues != null)
            {
                var keysArray = changeRequest.ErpPrimaryKeyValues.Select(x => x.Key).ToArray();
                for (int i = 1; i <= 10; i++)
                {
                    var erpKeyPair = changeRequest.ErpPrimaryKeyValues.ElementAtOrDefault(i - 1);
                    command.Parameters.Add("@" + parameterPrefix + "Erp" + i.ToString(), SqlDbType.VarChar).Value = erpKeyPair.Value == null ? Core.Sdk.Helpers.ConversionHelper.ToString(string.Empty) : Core.Sdk.Helpers.ConversionHelper.ToString(erpKeyPair.Value); ;
                }
                command.Parameters.Add("@" + parameterPrefix + "ErpKeyColumns", SqlDbType.VarChar).Value = DBConversionHelper.ToString(string.Join(";", keysArray));
            }
            else
            {
                // Without key values, all ten Erp slots and ErpKeyColumns are empty strings, so
                // the SELECT still finds every parameter it names.
                for (int i = 1; i <= 10; i++)
                {
                    command.Parameters.Add("@" + parameterPrefix + "Erp" + i.ToString(), SqlDbType.VarChar).Value = DBConversionHelper.ToString(string.Empty);
                }
                command.Parameters.Add("@" + parameterPrefix + "ErpKeyColumns", SqlDbType.VarChar).Value = DBConversionHelper.ToString(string.Empty);
            }
        }

        /// <summary>
        /// The priority comes from the processingPriority argument, not from the request, while
        /// Source, Retries and ProcessingState come from the request. A null NextAttemptAt is
        /// written as DBNull, which clears the column.
        /// </summary>
        internal static SqlCommand UpdateChangeRequestObject(IConnectivityChangeRequest changeRequest, int processingPriority)
        {
            var command = new SqlCommand(UpdateChangeRequestCommand);
            command.Parameters.Add("@Guid", System.Data.SqlDbType.UniqueIdentifier).Value = ConversionHelper.ToGuid(changeRequest.Guid);
            command.Parameters.Add("@Source", System.Data.SqlDbType.Int).Value = ConversionHelper.ToInt32(changeRequest.Source);
            command.Parameters.Add("@Retries", System.Data.SqlDbType.Int).Value = ConversionHelper.ToInt32(changeRequest.Retries);
            command.Parameters.Add("@ProcessingState", System.Data.SqlDbType.SmallInt).Value = ConversionHelper.ToInt16(changeRequest.ProcessingState);
            command.Parameters.Add("@ProcessingPriority", System.Data.SqlDbType.Int).Value = ConversionHelper.ToInt32(processingPriority);
            command.Parameters.Add("@NextAttemptAt", System.Data.SqlDbType.DateTime2).Value = changeRequest.NextAttemptAt ?? (object)DBNull.Value;

            return command;
        }

        internal static SqlCommand DeleteChangeRequestObject(Guid guid)
        {
            var command = new SqlCommand(DeleteChangeRequestObjectCommand);
            command.Parameters.Add("@Guid", System.Data.SqlDbType.UniqueIdentifier).Value = ConversionHelper.ToGuid(guid);
            return command;
        }
    }
}
