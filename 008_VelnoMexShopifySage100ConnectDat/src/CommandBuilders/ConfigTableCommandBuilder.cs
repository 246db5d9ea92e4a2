/*
 * Produces parameterized SQL commands that read and change rows of a config table described by a
 * ConfigTableSchema. The select reports next to each row how many rows share its identity, which
 * lets a caller spot duplicates. The update, delete, count and duplicate-cleanup commands all end
 * with the predicate from ConfigRowPredicateBuilder, so they identify a row the same way. New
 * values are bound with the "v_" prefix, so they never share a name with that predicate's "e_"
 * expected-value parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.CommandBuilders
{
    public static class ConfigTableCommandBuilder
    {
        private const string DuplicateCountColumn = "DuplicateCount__";
        private const string ValueParameterPrefix = "v_";
        private const string DeleteCountParameter = "deleteCount__";

        /// <summary>
        /// Callers read the duplicate count from the selected rows under this column alias.
        /// </summary>
        public static string DuplicateCountColumnName
        {
            get { return DuplicateCountColumn; }
        }

        public static SqlQueryBuilder BuildSelect(ConfigTableSchema schema)
        {
            string partitionColumnList = string.Join(", ", GetIdentityColumns(schema).Select(static column => "[" + column.ColumnName + "]"));
            // Each row carries the number of rows that share its identity values: two rows with
            // equal identity columns both get 2, and a unique row gets 1.
            string[] columnList = schema.Columns
                .Select(static column => "[" + column.ColumnName + "]")
                .Append($"COUNT(*) OVER (PARTITION BY {partitionColumnList}) AS [{DuplicateCountColumn}]")
                .ToArray();

            var queryBuilder = new SqlQueryBuilder()
                .Select(columnList)
                .From(schema.TableName);

            // Without sort columns, no ORDER BY is written and the database decides the row order.
            if (schema.SortColumns.Count > 0)
            {
                string sortColumnList = string.Join(", ", schema.SortColumns.Select(static column => "[" + column + "]"));
                queryBuilder.AppendLine("ORDER BY " + sortColumnList);
            }

            return queryBuilder;
        }

        public static SqlQueryBuilder BuildInsert(ConfigTableSchema schema, IReadOnlyDictionary<string, object?> values)
        {
            // Concurrency-token columns are left out, and only the columns the caller supplied are
            // inserted; schema columns absent from values get no entry.
            var providedColumns = schema.Columns
                .Where(static column => !column.IsConcurrencyToken)
                .Where(column => values.ContainsKey(column.ColumnName))
                .ToDictionary(static column => column.ColumnName, column => values[column.ColumnName]);

            // Column names are sorted case-insensitively, so Name, code and Id become [code],
            // [Id], [Name].
            string[] columnNames = providedColumns.Keys
                .OrderBy(static column => column, System.StringComparer.OrdinalIgnoreCase)
                .Select(static column => "[" + column + "]")
                .ToArray();

            var queryBuilder = new SqlQueryBuilder()
                .InsertInto(schema.TableName, columnNames);

            return queryBuilder.Values(providedColumns);
        }

        public static SqlQueryBuilder BuildUpdate(
            ConfigTableSchema schema,
            IReadOnlyDictionary<string, object?> expectedValues,
            IReadOnlyDictionary<string, object?> newValues)
        {
            // Identity parts, concurrency tokens and non-editable columns are never overwritten,
            // so the predicate below still finds the row by its old identity and token. Columns
            // that are not in newValues keep their current value.
            ConfigColumnSchema[] updateColumns = schema.Columns
                .Where(static column => column != null && column.IsEditable && !column.IsConcurrencyToken && !column.IsIdentityPart)
                .Where(column => newValues.ContainsKey(column.ColumnName))
                .ToArray();

            string[] assignments = updateColumns
                .Select(static column => $"[{column.ColumnName}] = @{ValueParameterPrefix}{column.ColumnName}")
                .ToArray();

            var queryBuilder = new SqlQueryBuilder()
                .AppendLine("UPDATE " + schema.TableName)
                .AppendLine("SET " + string.Join(", ", assignments));

            foreach (ConfigColumnSchema column in updateColumns)
            {
                queryBuilder.Parameters.Add(ValueParameterPrefix + column.ColumnName, newValues[column.ColumnName]);
            }

            // Because the keyed predicate also compares the concurrency token, a row whose token
            // has changed since it was read is not updated.
            return ConfigRowPredicateBuilder.AppendIdentityPredicate(queryBuilder, schema, expectedValues);
        }

        public static SqlQueryBuilder BuildDelete(ConfigTableSchema schema, IReadOnlyDictionary<string, object?> expectedValues)
        {
            var queryBuilder = new SqlQueryBuilder()
                .AppendLine("DELETE FROM " + schema.TableName);

            return ConfigRowPredicateBuilder.AppendIdentityPredicate(queryBuilder, schema, expectedValues);
        }

        public static SqlQueryBuilder BuildCount(ConfigTableSchema schema, IReadOnlyDictionary<string, object?> identityValues)
        {
            var queryBuilder = new SqlQueryBuilder()
                .SelectCount()
                .From(schema.TableName);

            // When the schema has a concurrency-token column, identityValues must carry its value
            // as well, because the predicate compares it too.
            return ConfigRowPredicateBuilder.AppendIdentityPredicate(queryBuilder, schema, identityValues);
        }

        public static SqlQueryBuilder BuildCleanupDuplicates(
            ConfigTableSchema schema,
            IReadOnlyDictionary<string, object?> identityValues,
            int rowsToDelete)
        {
            // The literal @deleteCount__ must stay in step with DeleteCountParameter. TOP deletes
            // at most rowsToDelete matching rows: with three identical rows and rowsToDelete 2,
            // one row remains.
            var queryBuilder = new SqlQueryBuilder()
                .AppendLine("DELETE TOP (@deleteCount__) FROM " + schema.TableName);

            queryBuilder.Parameters.Add(DeleteCountParameter, rowsToDelete);

            return ConfigRowPredicateBuilder.AppendIdentityPredicate(queryBuilder, schema, identityValues);
        }

        private static IReadOnlyList<ConfigColumnSchema> GetIdentityColumns(ConfigTableSchema schema)
        {
            // FullTuple mode uses all columns. Otherwise the identity-part columns are used,
            // falling back to all columns when none is marked, so the PARTITION BY list is not
            // empty while the table has columns.
            if (schema.IdentityMode == ConfigRowIdentityMode.FullTuple)
            {
                return schema.Columns;
            }

            ConfigColumnSchema[] identityColumns = schema.Columns
                .Where(static column => column.IsIdentityPart)
                .ToArray();

            return identityColumns.Length == 0
                ? schema.Columns
                : identityColumns;
        }
    }
}
