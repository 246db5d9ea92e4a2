/*
 * Builds the SqlCommand objects used for change tracking: database and table activation scripts,
 * catalog checks, reads and updates of the per-model bookkeeping rows in SC_ChangeTracking, and a
 * scheduler query that asks whether a source table has changes. Commands are returned without a
 * connection and are not executed; callers run them. Each bookkeeping row, keyed by ModelName,
 * holds a last and a target change tracking version plus a processing state. The scheduler query
 * scans changes after a given minimum version, up to a current version captured by the caller.
 * Values are bound as SqlParameters, except in the scheduler query, which writes the table name
 * and versions into its text.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.CommandBuilders;

public class ChangeTrackingCommandBuilder
{
    /// <summary>
    /// OBJECT_ID resolves the name in the current database; a name that does not resolve gives
    /// NULL, so the query returns no rows.
    /// </summary>
    private const string IsTableChangeTrackingEnabledCommand =
        "SELECT [object_id] " +
        "FROM [sys].[change_tracking_tables] " +
        "WHERE [object_id] = OBJECT_ID(@TableName)";

    /// <summary>
    /// Returns the flag itself, so the caller can tell whether tracking was enabled with
    /// TRACK_COLUMNS_UPDATED on, not just whether it is enabled.
    /// </summary>
    private const string IsColumnChangeTrackingEnabledCommand =
        "SELECT [is_track_columns_updated_on] " +
        "FROM [sys].[change_tracking_tables] " +
        "WHERE       [object_id] = OBJECT_ID(@TableName)";

    /// <summary>
    /// CHANGE_TRACKING_CURRENT_VERSION() is NULL when the database has no change tracking, and
    /// ISNULL turns that into 0.
    /// </summary>
    internal const string ChangeTrackingCurrentVersionCommand = "SELECT ISNULL(CHANGE_TRACKING_CURRENT_VERSION(), 0) AS CT_CurrentVersion";
    /// <summary>
    /// ISNULL inside MIN makes a model row with no version yet count as 0, pulling the minimum down
    /// so changes are scanned from the start. With no rows at all, MIN still returns NULL.
    /// </summary>
    internal const string MinLastChangeTrackingVersionCommand = "SELECT MIN(ISNULL([LastChangeTrackingVersion], 0)) FROM [dbo].[SC_ChangeTracking]";

    private const string IsDatabaseChangeTrackingEnabledCommand = @"SELECT [database_id]
FROM [sys].[change_tracking_databases]
WHERE [database_id] = DB_ID();";

    /// <summary>
    /// This update and the other three stamp ModifiedAt with the server clock through GETDATE() and
    /// touch only the row with the given ModelName.
    /// </summary>
    private const string UpdateLastChangeTrackingVersionCommand =
        "UPDATE [dbo].[SC_ChangeTracking] " +
        "SET [LastChangeTrackingVersion] = @LastChangeTrackingVersion " +
        ",[ModifiedAt] = GETDATE() " +
        "WHERE [ModelName] = @ModelName";

    private const string UpdateTargetChangeTrackingVersionCommand =
        "UPDATE [dbo].[SC_ChangeTracking] " +
        "SET [TargetChangeTrackingVersion] = @TargetChangeTrackingVersion " +
        ",[ModifiedAt] = GETDATE() " +
        "WHERE [ModelName] = @ModelName";

    private const string UpdateLastChangeDetectedCommand =
        "UPDATE [dbo].[SC_ChangeTracking] " +
        "SET [LastChangeDetectedAt] = @LastChangeDetectedAt " +
        ",[ModifiedAt] = GETDATE() " +
        "WHERE [ModelName] = @ModelName";

    private const string UpdateChangeTrackingProcessingStateCommand =
        "UPDATE [dbo].[SC_ChangeTracking] " +
        "SET [ProcessingState] = @ProcessingState " +
        ",[ProcessingDescription] = @ProcessingDescription " +
        ",[ModifiedAt] = GETDATE() " +
        "WHERE [ModelName] = @ModelName";

    private const string ChangeTrackingByModelNameCommand =
        "SELECT " +
        "[ModelName], [LastChangeTrackingVersion], [TargetChangeTrackingVersion], [ProcessingState], [ProcessingDescription], [LastChangeDetectedAt] " +
        "FROM [dbo].[SC_ChangeTracking] " +
        "WHERE [ModelName] = @ModelName";

    /// <summary>
    /// Every row carries the database's current version as CurrentTargetChangeTrackingVersion, so
    /// one read gives each model's progress and the version it could move up to.
    /// </summary>
    private const string ChangeTrackingsCommand =
        "SELECT " +
        "[ModelName], [LastChangeTrackingVersion], [TargetChangeTrackingVersion], [ProcessingState], [ProcessingDescription], [LastChangeDetectedAt], ISNULL(CHANGE_TRACKING_CURRENT_VERSION(), 0) [CurrentTargetChangeTrackingVersion] " +
        "FROM [dbo].[SC_ChangeTracking]";

    private const string ChangeTrackingExistsCommand =
        "SELECT [ModelName] " +
        "FROM [dbo].[SC_ChangeTracking] " +
        "WHERE [ModelName] = @ModelName";

    /// <summary>
    /// A new model's LastChangeTrackingVersion starts at the current version, or 0 without
    /// tracking, so changes made before the row existed are not scanned for it.
    /// </summary>
    private const string InsertChangeTrackingCommand =
        "INSERT INTO [dbo].[SC_ChangeTracking] (ModelName, LastChangeTrackingVersion, CreatedAt) " +
        "VALUES (@ModelName, ISNULL(CHANGE_TRACKING_CURRENT_VERSION(), 0), @CreatedAt)";

    /// <summary>
    /// Builds a SQL command to check if the database has change tracking enabled.
    /// </summary>
    internal static SqlCommand IsDatabaseChangeTrackingEnabled()
    {
        return new SqlCommand(IsDatabaseChangeTrackingEnabledCommand);
    }

    /// <summary>
    /// Returns a script to enable change tracking on the database by executing a dynamic SQL statement.
    /// </summary>
    private static string EnableDatabaseChangeTrackingCommand()
    {
        var commandBuilder = new StringBuilder();

        commandBuilder.AppendLine("DECLARE @DbName VARCHAR(100) = DB_NAME()");
        // ALTER DATABASE takes a name, not an expression, so the name from DB_NAME() is spliced
        // into a dynamic statement and bracketed. Changes are kept for 5 days before SQL Server
        // may clean them up.
        commandBuilder.AppendLine("DECLARE @EnableChangeTrackingCommand NVARCHAR(MAX) = N'ALTER DATABASE [' + @DbName + '] SET CHANGE_TRACKING = ON (CHANGE_RETENTION = 5 DAYS)'");
        commandBuilder.AppendLine("EXECUTE (@EnableChangeTrackingCommand)");

        return commandBuilder.ToString();
    }

    /// <summary>
    /// Builds a SQL command to enable change tracking on the database.
    /// </summary>
    internal static SqlCommand EnableDatabaseChangeTracking()
    {
        return new SqlCommand(EnableDatabaseChangeTrackingCommand());
    }

    /// <summary>
    /// Builds a SQL command to check if a table has change tracking enabled.
    /// </summary>
    internal static SqlCommand IsTableChangeTrackingEnabled(string tableName)
    {
        var command = new SqlCommand(IsTableChangeTrackingEnabledCommand);

        var tableNameParam = command.Parameters.Add("@TableName", SqlDbType.NVarChar);
        tableNameParam.Value = tableName ?? string.Empty;

        return command;
    }

    /// <summary>
    /// Returns a script to enable change tracking on table level by executing a dynamic SQL statement.
    /// </summary>
    private static string EnableTableChangeTrackingCommand()
    {
        var commandBuilder = new StringBuilder();

        // @TableName is the bound parameter and QUOTENAME brackets it inside the dynamic
        // statement. TRACK_COLUMNS_UPDATED = ON fills sys_change_columns, which the column mask
        // checks in AddTrackedTableColumns read.
        commandBuilder.AppendLine("DECLARE @EnableTableChangeTrackingCommand NVARCHAR(MAX) = N'ALTER TABLE ' + QUOTENAME(@TableName) + N' ENABLE CHANGE_TRACKING WITH (TRACK_COLUMNS_UPDATED = ON)'");
        commandBuilder.AppendLine("EXECUTE (@EnableTableChangeTrackingCommand)");

        return commandBuilder.ToString();
    }

    internal static SqlCommand EnableTableChangeTracking(string tableName)
    {
        var command = new SqlCommand(EnableTableChangeTrackingCommand());

        var tableNameParam = command.Parameters.Add("@TableName", SqlDbType.NVarChar);
        tableNameParam.Value = tableName ?? string.Empty;

        return command;
    }

    private static string DisableTableChangeTrackingCommand()
    {
        var commandBuilder = new StringBuilder();

        // The name is quoted the same way as when enabling, so one stripped name serves both
        // scripts.
        commandBuilder.AppendLine("DECLARE @DisableTableChangeTrackingCommand NVARCHAR(MAX) = N'ALTER TABLE ' + QUOTENAME(@TableName) + N' DISABLE CHANGE_TRACKING'");
        commandBuilder.AppendLine("EXECUTE (@DisableTableChangeTrackingCommand)");

        return commandBuilder.ToString();
    }

    internal static SqlCommand DisableTableChangeTracking(string tableName)
    {
        var command = new SqlCommand(DisableTableChangeTrackingCommand());

        var tableNameParam = command.Parameters.Add("@TableName", SqlDbType.NVarChar);
        tableNameParam.Value = tableName ?? string.Empty;

        return command;
    }

    internal static SqlCommand IsColumnChangeTrackingEnabled(string tableName)
    {
        var command = new SqlCommand(IsColumnChangeTrackingEnabledCommand);

        var tableNameParam = command.Parameters.Add("@TableName", SqlDbType.NVarChar);
        tableNameParam.Value = tableName ?? string.Empty;

        return command;
    }

    internal static SqlCommand GetUpdateLastChangeTrackingCommand(string modelName, long lastChangeTrackingVersion)
    {
        var command = new SqlCommand(UpdateLastChangeTrackingVersionCommand);

        var lastChangeTrackingVersionParam = command.Parameters.Add("@LastChangeTrackingVersion", SqlDbType.BigInt);
        lastChangeTrackingVersionParam.Value = DBConversionHelper.ToInt64(lastChangeTrackingVersion);

        var modelNameParam = command.Parameters.Add("@ModelName", SqlDbType.VarChar);
        modelNameParam.Value = DBConversionHelper.ToString(modelName);

        return command;
    }

    internal static SqlCommand GetUpdateTargetChangeTrackingCommand(string modelName, long targetChangeTrackingVersion)
    {
        var command = new SqlCommand(UpdateTargetChangeTrackingVersionCommand);

        var targetChangeTrackingVersionParam = command.Parameters.Add("@TargetChangeTrackingVersion", SqlDbType.BigInt);
        targetChangeTrackingVersionParam.Value = DBConversionHelper.ToInt64(targetChangeTrackingVersion);

        var modelNameParam = command.Parameters.Add("@ModelName", SqlDbType.VarChar);
        modelNameParam.Value = DBConversionHelper.ToString(modelName);

        return command;
    }

    internal static SqlCommand GetUpdateLastChangeDetectedCommand(string modelName, DateTime lastChangeDetectedAt)
    {
        var command = new SqlCommand(UpdateLastChangeDetectedCommand);

        var lastChangeDetectedAtParam = command.Parameters.Add("@LastChangeDetectedAt", SqlDbType.DateTime2);
        lastChangeDetectedAtParam.Value = DBConversionHelper.ToDateTime(lastChangeDetectedAt);

        var modelNameParam = command.Parameters.Add("@ModelName", SqlDbType.VarChar);
        modelNameParam.Value = DBConversionHelper.ToString(modelName);

        return command;
    }

    internal static SqlCommand GetUpdateChangeTrackingProcessingStateCommand(string modelName, ConnectivityProcessingState state, string description)
    {
        var command = new SqlCommand(UpdateChangeTrackingProcessingStateCommand);

        var processingStateParam = command.Parameters.Add("@ProcessingState", SqlDbType.SmallInt);
        // The state enum is written as its 16-bit number to match the SmallInt column.
        processingStateParam.Value = DBConversionHelper.ToInt16(state);

        var processingDescriptionParam = command.Parameters.Add("@ProcessingDescription", SqlDbType.VarChar);
        processingDescriptionParam.Value = DBConversionHelper.ToString(description);

        var modelNameParam = command.Parameters.Add("@ModelName", SqlDbType.VarChar);
        modelNameParam.Value = DBConversionHelper.ToString(modelName);

        return command;
    }

    internal static SqlCommand GetChangeTrackingCommand(string modelName)
    {
        var command = new SqlCommand(ChangeTrackingByModelNameCommand);

        var modelNameParam = command.Parameters.Add("@ModelName", SqlDbType.VarChar);
        modelNameParam.Value = ConversionHelper.ToString(modelName);

        return command;
    }

    internal static SqlCommand GetChangeTrackingsCommand()
    {
        return new SqlCommand(ChangeTrackingsCommand);
    }

    /// <summary>
    /// Builds a command that returns 1 when changes are available for the source table, otherwise 0.
    /// </summary>
    internal static SqlCommand GetChangeTrackingSchedulerCommand(long currentChangeTrackingVersion, long minLastChangeTrackingVersion, string sourceTableName, IEnumerable<SourceMapping> sourceMappings)
    {
        var commandBuilder = new StringBuilder();

        // Tables whose name starts with "SC_", in any letter case, count any change at all; every
        // other table counts only changes to its mapped columns.
        commandBuilder.Append(sourceTableName.StartsWith("SC_", StringComparison.OrdinalIgnoreCase)
            ? AddTrackedTable(sourceTableName, currentChangeTrackingVersion, minLastChangeTrackingVersion)
            : AddTrackedTableColumns(sourceTableName, sourceMappings, currentChangeTrackingVersion, minLastChangeTrackingVersion));

        // Scanning the change table can take long, so the timeout is raised to 300 seconds from
        // the default of 30.
        return new SqlCommand(commandBuilder.ToString())
        {
            CommandTimeout = 300
        };
    }

    /// <summary>
    /// Returns a one-value query: 1 when some change after minLastChangeTrackingVersion and at or
    /// below currentChangeTrackingVersion touched at least one mapped column, otherwise 0.
    /// </summary>
    private static string AddTrackedTableColumns(string sourceTableName, IEnumerable<SourceMapping> sourceMappings, long currentChangeTrackingVersion, long minLastChangeTrackingVersion)
    {
        var commandBuilder = new StringBuilder();

        var sourceMappingsArray = sourceMappings.ToArray();

        commandBuilder.AppendLine("SELECT CASE WHEN EXISTS (");
        commandBuilder.AppendLine("SELECT 1");
        // CHANGETABLE(CHANGES ...) yields rows changed after the given version; the table name and
        // both versions go into the text, not into parameters.
        commandBuilder.AppendLine($"FROM CHANGETABLE(CHANGES {sourceTableName}, {minLastChangeTrackingVersion}) AS ChangeTable");
        // Capping at the version the caller captured leaves changes made after that point for a
        // later run.
        commandBuilder.AppendLine($"WHERE SYS_CHANGE_VERSION <= {currentChangeTrackingVersion}");
        commandBuilder.AppendLine("AND (");

        // Each mapping adds one mask check, joined by OR. With two mappings, such as Orders.Status
        // and Orders.Total, the text holds two checks and one OR between them.
        for (var i = 0; i < sourceMappingsArray.Length; i++)
        {
            // COLUMNPROPERTY gives the column id for the mask test, and ISNULL turns a NULL result
            // into 0, so it counts as no match.
            commandBuilder.AppendLine("ISNULL(CHANGE_TRACKING_IS_COLUMN_IN_MASK(COLUMNPROPERTY(");
            // Single quotes in table and column names are doubled so each name stays inside its
            // SQL string literal.
            commandBuilder.AppendLine($"OBJECT_ID('{sourceMappingsArray[i].TableName?.Replace("'", "''")}'), '{sourceMappingsArray[i].ColumnName?.Replace("'", "''")}', 'ColumnId')");
            commandBuilder.AppendLine(", ChangeTable.sys_change_columns), 0) = 1");

            // OR is written only between checks, never after the last one.
            if (i < sourceMappingsArray.Length - 1)
            {
                commandBuilder.AppendLine("OR");
            }
        }

        commandBuilder.AppendLine(")");
        commandBuilder.AppendLine(") THEN 1 ELSE 0 END");

        return commandBuilder.ToString();
    }

    /// <summary>
    /// Same EXISTS query with no column filter: any change row in the version range gives 1.
    /// </summary>
    private static string AddTrackedTable(string sourceTableName, long currentChangeTrackingVersion, long minLastChangeTrackingVersion)
    {
        var commandBuilder = new StringBuilder();

        commandBuilder.AppendLine("SELECT CASE WHEN EXISTS (");
        commandBuilder.AppendLine("SELECT 1");
        commandBuilder.AppendLine($"FROM CHANGETABLE(CHANGES {sourceTableName}, {minLastChangeTrackingVersion}) AS ChangeTable");
        commandBuilder.AppendLine($"WHERE SYS_CHANGE_VERSION <= {currentChangeTrackingVersion}");
        commandBuilder.AppendLine(") THEN 1 ELSE 0 END");

        return commandBuilder.ToString();
    }

    /// <summary>
    /// Returns the ModelName only if a bookkeeping row exists; a null name is bound as an empty
    /// string.
    /// </summary>
    internal static SqlCommand ChangeTrackingExists(string modelName)
    {
        var command = new SqlCommand(ChangeTrackingExistsCommand);

        var modelNameParam = command.Parameters.Add("@ModelName", SqlDbType.VarChar);
        modelNameParam.Value = modelName ?? string.Empty;

        return command;
    }

    /// <summary>
    /// CreatedAt comes from this process's local clock, while the update commands stamp ModifiedAt
    /// with the server's GETDATE().
    /// </summary>
    internal static SqlCommand InsertChangeTracking(string modelName)
    {
        var command = new SqlCommand(InsertChangeTrackingCommand);

        var modelNameParam = command.Parameters.Add("@ModelName", SqlDbType.VarChar);
        modelNameParam.Value = ConversionHelper.ToString(modelName);

        var createdAtParam = command.Parameters.Add("@CreatedAt", SqlDbType.DateTime2);
        createdAtParam.Value = ConversionHelper.ToDateTime(DateTime.Now);

        return command;
    }
}
