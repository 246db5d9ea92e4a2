/*
 * Produces SQL text for primary key handling. One method reads a model's key definitions, putting
 * the model name into the text as a literal. The other copies key rows into a mapping table,
 * adding only rows whose ERP keys and shop are not already present.
 */
using System.Data;
using System.Text;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Helpers;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.CommandBuilders;

/// <summary>
///     Represents the class <c>PrimaryKeyCommandBuilder</c> that implements the Command Builder pattern for SQL
///     Commands.
/// </summary>
public class PrimaryKeyCommandBuilder
{
    /// <summary>
    ///     Defines the SQL command <c>getPrimaryKeyDefinitions</c> that instructs the Database to return the primary key
    ///     definitions
    /// </summary>
    private const string GetPrimaryKeyDefinitionsCommand =
        "SELECT * FROM [dbo].[SC_Config_PrimaryKeyDefinitions] WITH(READUNCOMMITTED) WHERE {0}";

    public static string GetPrimaryKeyDefinition(string objectName)
    {
        var stringBuilder = new StringBuilder();
        SqlStringHelper.ClauseAnd(stringBuilder, "[ModelName] = " + SqlStringHelper.ToSqlString(objectName));

        // The built predicate replaces {0}, so the result is plain text with no parameters to
        // bind.
        return string.Format(GetPrimaryKeyDefinitionsCommand, stringBuilder);
    }

    public static string BuildMappingInsert(string tableName, PrimaryKeyMappingQuery query)
    {
        // This one array drives both the insert columns and the select expressions, so they stay
        // aligned by position; for keys {A: "s.A"} the columns are ShopifyId, ShopId, A, CreatedAt
        // and the values are the ShopifyId expression, the ShopId expression, s.A and getdate().
        var erpColumns = query.ErpKeyExpressions.Keys.ToArray();

        var insertColumns = new[] { "ShopifyId", "ShopId" }
            .Concat(erpColumns)
            .Select(column => $"[{column}]")
            .Append("[CreatedAt]")
            .ToArray();

        var selectExpressions = new[] { query.ShopifyIdExpression, query.ShopIdExpression }
            .Concat(erpColumns.Select(column => query.ErpKeyExpressions[column]))
            .Append("getdate()")
            .ToArray();

        // A row counts as already mapped when every ERP key and the shop match; ShopifyId takes no
        // part in the check.
        var existingKeyMatch = erpColumns
            .Select(column => $"[existing].[{column}] = {query.ErpKeyExpressions[column]}")
            .Append($"[existing].[ShopId] = {query.ShopIdExpression}");

        var stringBuilder = new StringBuilder();
        stringBuilder.AppendLine($"INSERT INTO [dbo].[{tableName}] ({string.Join(", ", insertColumns)})");
        stringBuilder.AppendLine($"SELECT {string.Join(", ", selectExpressions)}");
        stringBuilder.AppendLine($"FROM {query.FromClause}");
        stringBuilder.AppendLine("WHERE NOT EXISTS (");
        stringBuilder.AppendLine($"    SELECT 1 FROM [dbo].[{tableName}] AS [existing] WITH(READUNCOMMITTED)");
        stringBuilder.AppendLine($"    WHERE {string.Join(" AND ", existingKeyMatch)}");
        stringBuilder.AppendLine(")");
        if (!string.IsNullOrWhiteSpace(query.WhereClause))
        {
            // The parentheses keep an OR inside the caller's clause from escaping the AND that
            // joins it to NOT EXISTS.
            stringBuilder.AppendLine($"  AND ({query.WhereClause})");
        }

        if (!string.IsNullOrWhiteSpace(query.GroupByClause))
        {
            stringBuilder.AppendLine($"GROUP BY {query.GroupByClause}");
        }

        return stringBuilder.ToString();
    }
}
