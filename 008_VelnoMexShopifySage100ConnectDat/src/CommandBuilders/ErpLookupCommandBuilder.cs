using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.CommandBuilders;

/// <summary>
/// Read-only command builders behind the admin UI pickers: the configured lookup tables and the
/// available columns of a sync rule's source table.
/// </summary>
public static class ErpLookupCommandBuilder
{
    private const string MandantParameter = "mandant";
    private const string ShopParameter = "shopId";
    private const string SourceTableParameter = "sourceTable";

    /// <summary>
    /// Parameter carrying the Sage class name a sync rule is bound to.
    /// </summary>
    private const string SageClassParameter = "sageClass";

    /// <summary>
    /// Parameter carrying the wildcard pattern that identifies user-defined columns.
    /// </summary>
    private const string UserFieldPatternParameter = "userFieldPattern";

    /// <summary>
    /// Sage's own definition catalog of the user fields configured on a class.
    /// </summary>
    private const string UserFieldDefinitionTable = "USysClassFields";

    /// <summary>
    /// Builds the query resolving a lookup definition's values and readable labels.
    /// <paramref name="shopId"/> must be given for a shop-scoped lookup — without it the shop
    /// part of the key would be silently lost.
    /// </summary>
    public static SqlQueryBuilder BuildLookup(LookupDefinition definition, short mandant, short? shopId = null)
    {
        if (definition.IsShopScoped && shopId == null)
        {
            throw new InvalidOperationException(
                $"The lookup on '{definition.TableName}' is scoped to one shop, but no shop was given. " +
                "Such a lookup belongs behind a dependent column (DependsOnColumn), not the plain path.");
        }

        string selectedColumns = $"{definition.ValueExpression} AS [Value], {definition.LabelExpression} AS [Label]";

        var builder = new SqlQueryBuilder(null);
        if (definition.IsDistinct)
        {
            builder.SelectDistinct(selectedColumns);
        }
        else
        {
            builder.Select(selectedColumns);
        }

        builder.From(definition.TableName, true);

        int filterIndex = 0;
        foreach (var (field, value) in definition.Filters)
        {
            // The index keeps the parameter name of each filter distinct.
            builder.WhereParameter(field, "=", $"f{filterIndex}", value);
            filterIndex++;
        }

        if (definition.IsTenantScoped)
        {
            builder.WhereParameter("Mandant", "=", MandantParameter, mandant);
        }

        if (definition.IsShopScoped)
        {
            builder.WhereParameter("ShopId", "=", ShopParameter, shopId!.Value);
        }

        if (definition.ActiveColumn is not null)
        {
            builder.WhereParameter(definition.ActiveColumn, "<>", "inactive", 0);
        }

        if (definition.ObsoleteMarkerColumn is not null)
        {
            builder.WhereNull(definition.ObsoleteMarkerColumn);
        }

        builder.AppendLine($"ORDER BY {definition.OrderByExpression}");

        return builder;
    }

    /// <summary>
    /// Builds the query returning the distinct columns of a source table via
    /// <c>sys.columns</c> — Value and Label carry the same name, the picker column convention.
    /// The table is addressed by name through the catalog instead of being interpolated, so the
    /// query stays parameterized. Columns come only from user tables (<c>is_ms_shipped = 0</c>).
    /// </summary>
    public static SqlQueryBuilder BuildSourceColumns(string sourceTableName)
    {
        var builder = new SqlQueryBuilder(null)
            .SelectDistinct("[name] AS [Value], [name] AS [Label]")
            .From("sys.columns", true)
            .AppendLine("WHERE [object_id] IN (SELECT [object_id] FROM sys.tables (NOLOCK) WHERE [name] = @sourceTable AND [is_ms_shipped] = 0)")
            .AppendLine("ORDER BY [Value]");
        builder.Parameters.Add(SourceTableParameter, sourceTableName);
        return builder;
    }

    /// <summary>
    /// Builds the query returning a source table's user-defined fields as value/label pairs: the
    /// fields defined on the Sage class in <c>USysClassFields</c> united with the table's columns
    /// whose name starts with <c>USER_</c>. The label is the field's description followed by its
    /// name, or just the name when no description is stored. The name pattern rides along as a
    /// parameter, so <c>%</c> and <c>_</c> stay wildcards of the <c>LIKE</c> and nothing else.
    /// </summary>
    /// <returns>
    /// <c>null</c> when both <paramref name="sageClass"/> and <paramref name="erpTableName"/> are
    /// blank: no query is better than a doomed one.
    /// </returns>
    public static SqlQueryBuilder? BuildUserFieldLookup(string sageClass, string erpTableName)
    {
        if (string.IsNullOrWhiteSpace(sageClass) && string.IsNullOrWhiteSpace(erpTableName))
        {
            return null;
        }

        var builder = new SqlQueryBuilder(null)
            .Select("n.[Value], CASE WHEN f.[Description] IS NULL OR LTRIM(RTRIM(f.[Description])) = '' THEN n.[Value] ELSE LTRIM(RTRIM(f.[Description])) + ' (' + n.[Value] + ')' END AS [Label]")
            .AppendLine("FROM (")
            .AppendLine("    SELECT [Field] AS [Value] FROM USysClassFields (NOLOCK) WHERE [Class] = @sageClass")
            .AppendLine("    UNION")
            .AppendLine("    SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @sourceTable AND COLUMN_NAME LIKE @userFieldPattern")
            .AppendLine(") n")
            .AppendLine("LEFT JOIN USysClassFields f (NOLOCK) ON f.[Class] = @sageClass AND f.[Field] = n.[Value]")
            .AppendLine("ORDER BY [Label]");
        builder.Parameters.Add(SageClassParameter, sageClass ?? string.Empty);
        builder.Parameters.Add(SourceTableParameter, erpTableName ?? string.Empty);
        builder.Parameters.Add(UserFieldPatternParameter, "USER[_]%");
        return builder;
    }

    /// <summary>
    /// Builds the query listing a source table's user-defined columns — the ones whose name
    /// starts with <c>USER_</c> — from <c>INFORMATION_SCHEMA</c>.
    /// </summary>
    public static SqlQueryBuilder BuildUserFields(string erpTableName)
    {
        return new SqlQueryBuilder(null)
            .Select("COLUMN_NAME")
            .From("INFORMATION_SCHEMA.COLUMNS", false)
            .WhereParameter("TABLE_NAME", "=", "tableName", erpTableName)
            .WhereParameter("COLUMN_NAME", "LIKE", UserFieldPatternParameter, "USER[_]%")
            .AppendLine("ORDER BY COLUMN_NAME");
    }
}
