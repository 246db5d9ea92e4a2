/*
 * Keeps the table that maps ERP (OfficeLine) keys to Shopify keys per model and shop; SyncTables
 * derives the table name from the model name. Each batch entry is dispatched by its operation
 * type. Update and Upsert are built from a delete followed by an insert. An insert writes only
 * when no Shopify id exists yet for the ERP key and shop, and it fails rather than replace a
 * different id. Before any row is touched, both keys are checked against the table's primary key
 * columns; bulk inserts from a query are first validated against the model's key definition.
 */
using System.Text;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Result;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.CommandBuilders;
using static VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Const.TableNames;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Const;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Query;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Database;

public class PrimaryKeyManager : DataProvider, IPrimaryKeyManager
{
    /// <summary>
    /// Supplies the column layout of the mapping tables, used both as the insert target and for the
    /// key column checks.
    /// </summary>
    private readonly ITableDefinitionManager _tableDefinitionManager;

    public PrimaryKeyManager(
        IDatabaseContext databaseContext,
        ITableDefinitionManager tableDefinitionManager,
        IQueryBuilderFactory queryBuilderFactory)
        : base(databaseContext, queryBuilderFactory)
    {
        _tableDefinitionManager = tableDefinitionManager;
    }

    public async Task<IPrimaryKeyDefinition> GetPrimaryKeyDefinitionAsync(string modelName)
    {
        // The definition is read from the database on every call and nothing is cached, so each
        // caller pays one round trip for it.
        System.Data.DataTable dataTable = await StaticSqlHelper.GetDataTableAsync(
            base.DatabaseContext,
            PrimaryKeyCommandBuilder.GetPrimaryKeyDefinition(modelName),
            false);

        return new PrimaryKeyDefinition(modelName, dataTable);
    }

    public async Task<IPrimaryKeyUpdateResult[]> UpdatePrimaryKeyMappingsAsync(
        IEnumerable<IModelKeyMapping> modelKeyMappings)
    {
        // Materialized once so the input is enumerated a single time; an empty input returns an
        // empty array without any database work.
        IModelKeyMapping[] modelKeyMappingArray = modelKeyMappings.ToArray();
        if (modelKeyMappingArray.IsNullOrEmpty())
        {
            return [];
        }

        List<IPrimaryKeyUpdateResult> results = new();
        // Mappings are applied one after another in input order. An exception from one entry stops
        // the loop, so later entries are not applied and the results gathered so far are not
        // returned.
        foreach (IModelKeyMapping modelKeyMapping in modelKeyMappingArray)
        {
            results.Add(await UpdatePrimaryKeyMappingAsync(modelKeyMapping));
        }

        return results.ToArray();
    }

    public async Task<int> InsertMappingsFromQueryAsync(
        string modelName,
        PrimaryKeyMappingQuery query,
        CancellationToken cancellationToken)
    {
        // Checks run in a fixed order before any write: table name, at least one ERP key
        // expression, a configured key definition, then a matching key.
        string tableName = SyncTables.GetPrimaryKeysTableName(modelName);
        if (string.IsNullOrWhiteSpace(tableName))
        {
            throw new NullReferenceException("Unable to get PK table for '" + modelName + "'!");
        }

        if (query.ErpKeyExpressions.Count == 0)
        {
            throw new ArgumentException("No OfficeLine key columns given for '" + modelName + "'.", nameof(query));
        }

        // DE: Die Schlüsselspalten der Abfrage müssen zum OfficeLine-Schlüssel des Modells passen.
        // EN: The key columns of the query must match the model's OfficeLine key.
        IPrimaryKeyDefinition? primaryKeyDefinition = await GetPrimaryKeyDefinitionAsync(modelName);
        if (primaryKeyDefinition is null)
        {
            throw new KeyNotFoundException("No primary key definition is configured for '" + modelName + "'!");
        }

        // Any result other than Valid aborts, and the message carries both the model's OfficeLine
        // columns and the supplied column names so the mismatch can be read off directly.
        PrimaryKeyCheckResult keyCheckResult = primaryKeyDefinition.ValidatePrimaryKeyOfficeLine(query.ErpKeyExpressions.Keys);
        if (keyCheckResult != PrimaryKeyCheckResult.Valid)
        {
            throw new InvalidOperationException(
                $"The OfficeLine key of '{modelName}' is " +
                $"'{string.Join(";", primaryKeyDefinition.PrimaryKeyColumnsOfficeLine)}', but the mapping query supplies " +
                $"'{string.Join(";", query.ErpKeyExpressions.Keys)}' ({keyCheckResult}).");
        }

        // Cancellation is honoured only here, after the validation reads and before the insert is
        // built and executed.
        cancellationToken.ThrowIfCancellationRequested();

        SqlQueryBuilder queryBuilder = base.QueryBuilderFactory.GetSqlBuilder();
        // The query's parameters are copied onto the builder so the generated INSERT can reference
        // them by name.
        foreach (KeyValuePair<string, object?> parameter in query.Parameters)
        {
            queryBuilder.Parameters.Add(parameter.Key, parameter.Value!);
        }

        queryBuilder.AppendLine(PrimaryKeyCommandBuilder.BuildMappingInsert(tableName, query));
        return await base.ExecuteAsync(queryBuilder);
    }

    private async Task<IPrimaryKeyUpdateResult> UpdatePrimaryKeyMappingAsync(IModelKeyMapping modelKeyMapping)
    {
        // The operation type alone decides the path, and each of the four supported types returns
        // exactly one result.
        switch (modelKeyMapping.OperationType)
        {
            case CrudOperationType.Create:
                return await InsertAsync(
                    modelKeyMapping.ModelName,
                    modelKeyMapping.ErpPrimaryKey,
                    modelKeyMapping.ShopifyPrimaryKey);
            case CrudOperationType.Update:
                return await UpdateAsync(
                    modelKeyMapping.ModelName,
                    modelKeyMapping.ErpPrimaryKey,
                    modelKeyMapping.ShopifyPrimaryKey);
            case CrudOperationType.Upsert:
                return await UpsertAsync(
                    modelKeyMapping.ModelName,
                    modelKeyMapping.ErpPrimaryKey,
                    modelKeyMapping.ShopifyPrimaryKey);
            case CrudOperationType.Delete:
                return await DeleteAsync(
                    modelKeyMapping.ModelName,
                    modelKeyMapping.ErpPrimaryKey,
                    modelKeyMapping.ShopifyPrimaryKey);
            default:
                // Any other operation type is a hard failure; the message carries the model name,
                // ERP key and Shopify id for diagnosis.
                StringBuilder contentBuilder = new();
                contentBuilder.AppendLine($"Unable to execute an update process for '{modelKeyMapping.OperationType}'")
                    .AppendLine($"ModelName: '{modelKeyMapping.ModelName}'")
                    .AppendLine($"PrimaryKey: {modelKeyMapping.ErpPrimaryKey}")
                    .AppendLine($"ShopifyId: {modelKeyMapping.ShopifyId}");

                throw new NotSupportedException(contentBuilder.ToString());
        }
    }

    private async Task<IPrimaryKeyUpdateResult> UpdateAsync(string modelName, ErpPrimaryKey erpPrimaryKey, ShopifyPrimaryKey shopifyPrimaryKey)
    {
        // Update requires the delete to report exactly one removed row. Otherwise the failed
        // delete result is returned and nothing is inserted.
        IPrimaryKeyUpdateResult deleteResult = await DeleteAsync(modelName, erpPrimaryKey, shopifyPrimaryKey);
        return deleteResult.Success
            ? await InsertAsync(modelName, erpPrimaryKey, shopifyPrimaryKey)
            : deleteResult;
    }

    private async Task<IPrimaryKeyUpdateResult> UpsertAsync(string modelName, ErpPrimaryKey erpPrimaryKey, ShopifyPrimaryKey shopifyPrimaryKey)
    {
        // Unlike UpdateAsync, this ignores the delete result, so the insert runs whether or not a
        // row existed.
        await DeleteAsync(modelName, erpPrimaryKey, shopifyPrimaryKey);
        return await InsertAsync(modelName, erpPrimaryKey, shopifyPrimaryKey);
    }

    private async Task<IPrimaryKeyUpdateResult> InsertAsync(
        string modelName,
        ErpPrimaryKey erpPrimaryKey,
        ShopifyPrimaryKey shopifyPrimaryKey)
    {
        string tableName = SyncTables.GetPrimaryKeysTableName(modelName);
        if (string.IsNullOrWhiteSpace(tableName))
        {
            throw new NullReferenceException("Unable to get PK table for '" + modelName + "'!");
        }

        // Loaded up front because this table is the INSERT target below.
        ITable tableDefinition = await _tableDefinitionManager.GetAsync(tableName);

        // Each key must match the table's primary key once the other key's columns are removed.
        // For example, with table key columns K1, ShopId and ShopifyId and Shopify key names
        // ShopId and ShopifyId, the ERP key must match K1. Removing K1 in turn leaves ShopId and
        // ShopifyId for the Shopify key.
        await EnsurePrimaryKeyColumnsAsync(modelName, erpPrimaryKey, shopifyPrimaryKey.GetKeyNames());
        await EnsurePrimaryKeyColumnsAsync(modelName, shopifyPrimaryKey, erpPrimaryKey.GetKeyNames());

        // The lookup must come before the insert. An equal stored id makes the call a success with
        // nothing written, a different id throws in EnsureNoConflictingMapping, and only a blank
        // result leads to a write.
        string shopifyId = await GetShopifyIdAsync(shopifyPrimaryKey.ShopId, modelName, erpPrimaryKey);
        EnsureNoConflictingMapping(modelName, shopifyId, shopifyPrimaryKey);
        if (!string.IsNullOrWhiteSpace(shopifyId))
        {
            return new PrimaryKeyUpdateResult()
            {
                ShopifyPrimaryKey = shopifyPrimaryKey,
                ErpPrimaryKey = erpPrimaryKey,
                ModelName = modelName,
                Success = true
            };
        }

        // CreatedAt takes the local clock; the other columns come from the SQL parameters of both
        // keys.
        var values = new Dictionary<string, object>() { { "CreatedAt", DateTime.Now } };
        values.AddMultiple(erpPrimaryKey.GetSqlParameters());
        values.AddMultiple(shopifyPrimaryKey.GetSqlParameters());

        SqlQueryBuilder sqlBuilder = base.QueryBuilderFactory.GetSqlBuilder();
        sqlBuilder
            .InsertInto(tableDefinition.Name, values.Keys
                .OrderBy(x => x, StringComparer.OrdinalIgnoreCase).Select(x => $"[{x}]").ToArray())
            .Values(values);

        int queryResult = await base.ExecuteAsync(sqlBuilder);

        // Exactly one affected row is required; any other count is treated as a failed insert and
        // throws.
        if (queryResult != 1)
        {
            throw new InvalidOperationException("Model: " + modelName + " Unable to insert new primary key mapping!");
        }

        return new PrimaryKeyUpdateResult()
        {
            ShopifyPrimaryKey = shopifyPrimaryKey,
            ErpPrimaryKey = erpPrimaryKey,
            ModelName = modelName,
            Success = true
        };
    }

    private async Task<IPrimaryKeyUpdateResult> DeleteAsync(string modelName, ErpPrimaryKey erpPrimaryKey, ShopifyPrimaryKey shopifyPrimaryKey, bool considerShopifyId = true)
    {
        string tableName = SyncTables.GetPrimaryKeysTableName(modelName);
        if (string.IsNullOrWhiteSpace(tableName))
        {
            throw new NullReferenceException("Unable to get PK table for '" + modelName + "'!");
        }

        await EnsurePrimaryKeyColumnsAsync(modelName, erpPrimaryKey, shopifyPrimaryKey.GetKeyNames());
        await EnsurePrimaryKeyColumnsAsync(modelName, shopifyPrimaryKey, erpPrimaryKey.GetKeyNames());

        string shopIdParameterName = "pShopId";

        SqlQueryBuilder sqlBuilder = base.QueryBuilderFactory.GetSqlBuilder();

        // The first attempt deletes only the row whose ERP key and Shopify key both match.
        if (considerShopifyId)
        {
            sqlBuilder
                .Delete(tableName, erpPrimaryKey)
                .WhereParameter(shopifyPrimaryKey)
                .SelectRowCount();
        }
        else
        {
            // The fallback deletes by ERP key and shop alone, removing the mapping whatever
            // Shopify id it points to.
            sqlBuilder
                .Delete(tableName, erpPrimaryKey)
                .WhereParameter("ShopId", "=", shopIdParameterName)
                .SelectRowCount();
            sqlBuilder.Parameters.Add(shopIdParameterName, shopifyPrimaryKey.ShopId);
        }

        // The value read back is treated as the number of deleted rows, and 1 counts as success.
        int queryResult = await base.GetFirstResultAsync<int>(
            sqlBuilder,
            true,
            i => i == 1);

        // If the exact-match delete removed nothing, the method recurses once with
        // considerShopifyId false, and that call cannot recurse again. Example: an ERP key is
        // mapped to id A in shop 1 and a delete arrives with id B. The first delete removes 0
        // rows, and the fallback removes the A row and succeeds.
        if (considerShopifyId && queryResult <= 0)
        {
            return await DeleteAsync(modelName, erpPrimaryKey, shopifyPrimaryKey, false);
        }

        // Two or more removed rows also count as failure, because only exactly one row means
        // success.
        return new PrimaryKeyUpdateResult()
        {
            ShopifyPrimaryKey = shopifyPrimaryKey,
            ErpPrimaryKey = erpPrimaryKey,
            Success = queryResult == 1,
            ModelName = modelName
        };
    }

    /// <summary>
    /// Passes when nothing is stored yet, or when the stored id equals the new one under an exact,
    /// case-sensitive comparison. Any different stored id throws, so an insert never replaces an
    /// existing mapping.
    /// </summary>
    private static void EnsureNoConflictingMapping(string modelName, string existingShopifyId, ShopifyPrimaryKey shopifyPrimaryKey)
    {
        if (string.IsNullOrWhiteSpace(existingShopifyId))
        {
            return;
        }

        if (string.Equals(existingShopifyId, shopifyPrimaryKey.ShopifyId, StringComparison.Ordinal))
        {
            return;
        }

        throw new InvalidOperationException(
            $"Model: {modelName} is already mapped to '{existingShopifyId}' for this ERP key and shop; " +
            $"'{shopifyPrimaryKey.ShopifyId}' was not written. An existing mapping is never overwritten. " +
            "Decide which shop object counts - see Verification/CheckDuplicateArticleKeys.sql.");
    }

    private async Task EnsurePrimaryKeyColumnsAsync(string modelName, PrimaryKey primaryKey, HashSet<string> excludedColumns)
    {
        string tableName = SyncTables.GetPrimaryKeysTableName(modelName);
        ITable tableDefinition = await _tableDefinitionManager.GetAsync(tableName);

        // The other key's column names are dropped by each column's Name, and the remaining
        // columns are compared by NameInvariant.
        string[] tableDefinitionKeys = tableDefinition.PrimaryKey
            .Where(x => !excludedColumns.Contains(x.Name))
            .Select(x => x.NameInvariant)
            .ToArray();

        if (primaryKey.KeysMatch(tableDefinitionKeys))
        {
            return;
        }

        // On a mismatch, both column lists go into the message so the difference is visible
        // without a debugger.
        StringBuilder contentBuilder = new();
        contentBuilder
            .AppendLine($"Model: '{modelName}': Keys from table do not match with key!")
            .AppendLine($"Key: {string.Join(", ", primaryKey.Keys)}")
            .AppendLine($"Table: {string.Join(", ", tableDefinitionKeys)}");

        throw new KeyNotFoundException(contentBuilder.ToString());
    }

    /// <summary>
    /// Returns the stored Shopify id for the ERP key within one shop; InsertAsync treats a blank
    /// result as "no mapping yet".
    /// </summary>
    public async Task<string> GetShopifyIdAsync(short shopId, string modelName, ErpPrimaryKey erpPrimaryKey)
    {
        string tableName = SyncTables.GetPrimaryKeysTableName(modelName);

        SqlQueryBuilder sqlBuilder = base.QueryBuilderFactory.GetSqlBuilder();
        sqlBuilder
            .Select(nameof(ShopifyPrimaryKey.ShopifyId))
            .From(tableName, true)
            .WhereParameter(erpPrimaryKey)
            .WhereParameter("ShopId", "=", "ShopId", shopId);

        try
        {
            return await base.GetFirstResultAsync<string>(sqlBuilder, false, null);
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Reverse lookup: every mapping row with the given Shopify key yields one ERP key, so the
    /// result can hold several keys or none.
    /// </summary>
    public async Task<ErpPrimaryKey[]> GetErpPrimaryKeysAsync(string modelName, ShopifyPrimaryKey shopifyPrimaryKey)
    {
        string tableName = SyncTables.GetPrimaryKeysTableName(modelName);
        IPrimaryKeyDefinition? primaryKeyDefinition = await GetPrimaryKeyDefinitionAsync(modelName);

        if (primaryKeyDefinition is null)
        {
            throw new InvalidOperationException();
        }

        SqlQueryBuilder sqlBuilder = base.QueryBuilderFactory.GetSqlBuilder();
        // Only the model's OfficeLine key columns are selected, in the definition's order, and the
        // same list is used to read each row back.
        sqlBuilder
            .Select(primaryKeyDefinition.PrimaryKeyColumnsOfficeLine.ToArray())
            .From(tableName, true)
            .WhereParameter(shopifyPrimaryKey);

        System.Data.DataTable? dataTable = await base.GetDataTableAsync(sqlBuilder);
        // A null table is reported as no matches rather than as an error.
        if (dataTable is null)
        {
            return [];
        }

        List<ErpPrimaryKey> erpPrimaryKeys = new();
        foreach (System.Data.DataRow row in dataTable.Rows)
        {
            Dictionary<string, object> valueDictionary = new();
            foreach (string column in primaryKeyDefinition.PrimaryKeyColumnsOfficeLine)
            {
                // DataRow returns DBNull.Value for a database NULL, so such a column reaches the
                // ERP key as DBNull.
                valueDictionary.Add(column, row[column]);
            }

            erpPrimaryKeys.Add(new ErpPrimaryKey(valueDictionary));
        }

        return erpPrimaryKeys.ToArray();
    }
}
