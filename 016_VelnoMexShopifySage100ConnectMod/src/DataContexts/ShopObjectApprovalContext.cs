/*
 * Reads and writes a single approval flag column on an ERP record using SQL built by hand. Both
 * methods load the table definition, find the named column case-insensitively, and pick the value
 * that means approved from the column's user type. They then add one parameterized equality
 * condition per primary-key column, taking each value from the ERP key. Reading counts matching
 * rows through the base DataProvider, while writing opens its own connection and transaction so it
 * can check the affected-row count before committing.
 */
using System.Text;
using Dapper;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Model.ObjectCreation.Contracts.DataContext;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Model.ObjectCreation.DataContexts;

internal class ShopObjectApprovalContext : DataProvider, IShopObjectApprovalContext
{
    private readonly ILogger<ShopObjectApprovalContext> _logger;
    private readonly ITableDefinitionManager _tableDefinitionManager;

    public ShopObjectApprovalContext(IDatabaseContext databaseContext, ILogger<ShopObjectApprovalContext> logger,
        ITableDefinitionManager tableDefinitionManager,
        IQueryBuilderFactory queryBuilderFactory) : base(databaseContext, queryBuilderFactory)
    {
        _tableDefinitionManager = tableDefinitionManager;
        _logger = logger;
    }

    public async Task<bool> GetApprovalStatusAsync(string tableName, string columnName, string modelName,
        ErpPrimaryKey primaryKey)
    {
        var table = await _tableDefinitionManager.GetAsync(tableName);

        // A column name that is not in the table definition makes the record count as not approved
        // rather than raising an error.
        var checkColumn = table.Columns.FirstOrDefault(x => x.Name.Equals(columnName, StringComparison.OrdinalIgnoreCase));

        if (checkColumn == null)
            return false;

        var valueComparer = GetApprovalCompareValue(checkColumn.UserColumnType);

        var cmdQuery = new StringBuilder();

        // ISNULL turns a NULL flag into 0, which fails every comparison, so NULL means not
        // approved. Example: a bit column gives "WHERE ISNULL(col, 0) = 1".
        cmdQuery.AppendLine("SELECT COUNT(0) AS [Status]")
            .AppendLine($"FROM {tableName} (NOLOCK)")
            .AppendLine($"WHERE ISNULL({columnName}, 0) {valueComparer}");

        var parameters = new DynamicParameters();

        // Every primary-key column of the table must appear in the ERP key; a missing one is
        // logged and throws before any query runs.
        foreach (var pkColumn in table.PrimaryKey)
        {
            if (!primaryKey.TryGetValue(pkColumn.Name, out var keyValue))
            {
                string errorMessage =
                    $"ChangeRequest for '{modelName}' does not contain ERP primary key for: '{pkColumn.Name}'!";

                _logger.LogError(errorMessage);
                throw new InvalidOperationException(errorMessage);
            }
            var parameterName = pkColumn.Name;
            
            // Each key condition starts with AND because the WHERE clause above already exists,
            // and the parameter names reuse the column names.
            cmdQuery.AppendLine($"AND {pkColumn.Name} = @{parameterName}");
            parameters.Add(parameterName, keyValue);
        }

        var count = await GetCountAsync(cmdQuery.ToString(), parameters);
        // Exactly one matching row means approved, and any other count, zero included, gives
        // false.
        return count == 1;
    }

    public async Task SetApprovalStatusAsync(string tableName, string columnName, string modelName, ErpPrimaryKey primaryKey)
    {
        var table = await _tableDefinitionManager.GetAsync(tableName);

        var checkColumn =
            table.Columns.FirstOrDefault(x => x.Name.Equals(columnName, StringComparison.OrdinalIgnoreCase));

        // An unknown column leaves the record unchanged and raises no error.
        if (checkColumn == null)
            return;

        // The value is written into the SET clause as a literal rather than a parameter: -1 for
        // khkboolean and 1 for any other type.
        var valueComparer = GetApprovalSetValue(checkColumn.UserColumnType);

        var commandQuery = new StringBuilder();
        commandQuery.AppendLine($"UPDATE {tableName} SET {columnName} = {valueComparer}");

        var parameters = new DynamicParameters();
        // Records whether the WHERE clause has been written, so the first key column opens it and
        // later columns are joined with AND.
        var hasWhere = false;

        foreach (var pkColumn in table.PrimaryKey)
        {
            if (!primaryKey.TryGetValue(pkColumn.Name, out var keyValue))
            {
                string errorMessage =
                    $"ChangeRequest for '{modelName}' does not contain ERP primary key for: '{pkColumn.Name}'!";

                _logger.LogError(errorMessage);
                throw new InvalidOperationException(errorMessage);
            }

            commandQuery.AppendLine(hasWhere ? "AND " + pkColumn.Name + " = @" + pkColumn.Name : "WHERE " + pkColumn.Name + " = @" + pkColumn.Name);
            parameters.Add(pkColumn.Name, keyValue);

            hasWhere = true;
        }

        // With no primary-key columns there is no WHERE clause and the update would touch every
        // row, so nothing is executed.
        if (!hasWhere)
            return;

        // The transaction is opened explicitly so the affected-row count can be
        // verified before committing: approval storage must never silently turn
        // into a mass update.
        await using var connection = new SqlConnection(DatabaseContext.DatabaseConnection.ConnectionString);
        // A new SqlConnection is built from the context's connection string, so this update runs
        // in its own transaction.
        await connection.OpenAsync();
        await using var transaction = await connection.BeginTransactionAsync();

        var affectedRows = await connection.ExecuteAsync(commandQuery.ToString(), parameters, transaction);

        // Zero affected rows is still committed and nothing is logged; only a count above one
        // causes a rollback.
        if (affectedRows > 1)
        {
            _logger.LogError(
                $"Approval update for model '{modelName}' on {tableName}.{columnName} would affect {affectedRows} rows " +
                $"(expected at most 1) - rolling back. Key: '{primaryKey}'.");

            await transaction.RollbackAsync();
            return;
        }

        await transaction.CommitAsync();
    }

    private static string GetApprovalCompareValue(string columnType)
    {
        // Type names are compared case-insensitively through ToLower. khkboolean stores approved
        // as -1 and bit as 1, and for any other type a value greater than 0 counts as approved.
        return columnType.ToLower() switch
        {
            "khkboolean" => "= -1",
            "bit" => "= 1",
            _ => "> 0"
        };
    }

    private static int GetApprovalSetValue(string columnType)
    {
        // Any type other than khkboolean gets 1, which meets both the "= 1" check and the "> 0"
        // check in GetApprovalCompareValue.
        return columnType.ToLower() switch
        {
            "khkboolean" => -1,
            "bit" => 1,
            _ => 1
        };
    }
}
