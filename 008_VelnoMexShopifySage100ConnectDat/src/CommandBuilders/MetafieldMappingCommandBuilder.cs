/*
 * Adds to the caller's builder a select of the trimmed Namespace, MetafieldKey and ValueType of
 * one model's rows in the metafield mapping table, and returns that same builder so the caller can
 * keep chaining. Rows with an empty value in any of the three columns are filtered out.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.CommandBuilders;

/// <summary>
///     Builds the shared query for deriving user-defined metafield property names from configured mappings.
/// </summary>
public static class MetafieldMappingCommandBuilder
{
    private const string ModelNameParameter = "modelName";

    public static SqlQueryBuilder BuildSelectMappings(SqlQueryBuilder queryBuilder, string modelName)
    {
        // The filters compare the raw columns, not the trimmed ones; a NULL column also drops the
        // row, because NULL <> '' is never true.
        return queryBuilder
            .Select("LTRIM(RTRIM([Namespace])) AS Namespace", "LTRIM(RTRIM([MetafieldKey])) AS MetafieldKey",
                "LTRIM(RTRIM([ValueType])) AS ValueType")
            .From("[dbo].[SC_Config_MetafieldMappings]", true)
            .WhereParameter("ModelName", "=", ModelNameParameter, modelName)
            .WhereParameter("Namespace", "<>", "emptyNamespace", string.Empty)
            .WhereParameter("MetafieldKey", "<>", "emptyKey", string.Empty)
            .WhereParameter("ValueType", "<>", "emptyValueType", string.Empty);
    }
}
