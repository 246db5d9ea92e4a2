/*
 * Adds to a SQL command the WHERE condition that picks out one config row by the values a caller
 * expects it to hold, so that the updates, deletes and counts built elsewhere all target that row.
 * AppendIdentityPredicate chooses one of two forms: when the schema has a concurrency-token
 * column, it compares the identity columns plus that token; otherwise it compares every column.
 * Expected values are bound as parameters prefixed "e_", which keeps them apart from other
 * parameters on the same builder.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.CommandBuilders
{
    public static class ConfigRowPredicateBuilder
    {
        private const string ExpectedParameterPrefix = "e_";

        public static SqlQueryBuilder AppendIdentityPredicate(
            SqlQueryBuilder queryBuilder,
            ConfigTableSchema schema,
            IReadOnlyDictionary<string, object?> expectedValues)
        {
            // Only the first concurrency-token column is used. Without one, a row can only be
            // identified by its full contents.
            ConfigColumnSchema? concurrencyColumn = schema.Columns.FirstOrDefault(static column => column.IsConcurrencyToken);
            if (concurrencyColumn == null)
            {
                return AppendFullTuplePredicate(queryBuilder, schema, expectedValues);
            }

            return AppendKeyedPredicate(queryBuilder, schema, concurrencyColumn, expectedValues);
        }

        private static SqlQueryBuilder AppendKeyedPredicate(
            SqlQueryBuilder queryBuilder,
            ConfigTableSchema schema,
            ConfigColumnSchema concurrencyColumn,
            IReadOnlyDictionary<string, object?> expectedValues)
        {
            // Identity-part columns come first and the token column last, each compared with "="
            // against its own parameter; for example, column Id becomes [Id] = @e_Id.
            foreach (ConfigColumnSchema column in schema.Columns.Where(static column => column.IsIdentityPart).Append(concurrencyColumn))
            {
                string parameterName = ExpectedParameterPrefix + column.ColumnName;
                queryBuilder.Parameters.Add(parameterName, GetExpected(expectedValues, column.ColumnName));

                queryBuilder.WhereParameter(column.ColumnName, "=", parameterName);
            }

            return queryBuilder;
        }

        private static SqlQueryBuilder AppendFullTuplePredicate(
            SqlQueryBuilder queryBuilder,
            ConfigTableSchema schema,
            IReadOnlyDictionary<string, object?> expectedValues)
        {
            string columnList = string.Join(", ", schema.Columns.Select(static column => "[" + column.ColumnName + "]"));
            var parameterNames = new List<string>(schema.Columns.Count);

            foreach (ConfigColumnSchema column in schema.Columns)
            {
                string parameterName = ExpectedParameterPrefix + column.ColumnName;
                parameterNames.Add("@" + parameterName);
                queryBuilder.Parameters.Add(parameterName, GetExpected(expectedValues, column.ColumnName));
            }

            // INTERSECT treats NULL as equal to NULL, so a column holding NULL matches an expected
            // null, which a plain "=" comparison would not.
            queryBuilder.AppendLine($"WHERE EXISTS (SELECT {columnList} INTERSECT SELECT {string.Join(", ", parameterNames)})");
            return queryBuilder;
        }

        private static object? GetExpected(IReadOnlyDictionary<string, object?> expectedValues, string columnName)
        {
            // A column missing from the dictionary is expected to be null instead of causing an
            // error.
            return expectedValues.TryGetValue(columnName, out object? value) ? value : null;
        }
    }
}
