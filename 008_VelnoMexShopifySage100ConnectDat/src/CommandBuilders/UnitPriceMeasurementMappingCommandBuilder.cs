/*
 * Builds queries for the unit price measurement mapping table, which pairs a base price unit text
 * with a measured unit and a factor. Each method appends to a builder supplied by the caller and
 * returns that same builder. The selects trim values and exclude empty entries through parameters.
 * BuildSelectErpSourceValues reads the distinct units in use from the article table.
 * BuildInsertMissing adds unmapped units with factor 1.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.CommandBuilders;

public static class UnitPriceMeasurementMappingCommandBuilder
{
    private const string MappingTable = "[dbo].[SC_Config_UnitPriceMeasurementMapping]";
    private const string ArticleTable = "[dbo].[KHKArtikel]";

    /// <summary>
    /// Rows with an empty source, an empty measured unit, or a factor of zero or less are skipped.
    /// SQL Server ignores trailing blanks when comparing strings, so an all-blank value also counts
    /// as empty.
    /// </summary>
    public static SqlQueryBuilder BuildSelectMappings(SqlQueryBuilder queryBuilder)
        => queryBuilder
            .Select(
                "LTRIM(RTRIM([SourceValue])) AS SourceValue",
                "LTRIM(RTRIM([MeasuredUnit])) AS MeasuredUnit",
                "[Factor] AS Factor")
            .From(MappingTable)
            .WhereParameter("SourceValue", "<>", "emptySourceValue", "")
            .WhereParameter("MeasuredUnit", "<>", "emptyMeasuredUnit", "")
            .WhereParameter("Factor", ">", "minFactor", 0);

    public static SqlQueryBuilder BuildSelectConfiguredSourceValues(SqlQueryBuilder queryBuilder)
        => queryBuilder
            .Select("LTRIM(RTRIM([SourceValue]))")
            .From(MappingTable)
            .WhereParameter("SourceValue", "<>", "emptySourceValue", "");

    /// <summary>
    /// DISTINCT applies after trimming, so " kg" and "kg" collapse into one value.
    /// </summary>
    public static SqlQueryBuilder BuildSelectErpSourceValues(SqlQueryBuilder queryBuilder)
        => queryBuilder
            .SelectDistinct("LTRIM(RTRIM([Grundpreiseinheit]))")
            .From(ArticleTable)
            .WhereParameter("Grundpreiseinheit", "<>", "emptyUnit", "");

    public static SqlQueryBuilder BuildInsertMissing(
        SqlQueryBuilder queryBuilder,
        IReadOnlyList<KeyValuePair<string, string>> rows)
    {
        var values = new List<string>(rows.Count);
        // Each row gets indexed parameters, so two rows produce the VALUES list (@source0,
        // @unit0), (@source1, @unit1).
        for (var index = 0; index < rows.Count; index++)
        {
            values.Add($"(@source{index}, @unit{index})");
            queryBuilder.Parameters.Add($"source{index}", rows[index].Key);
            queryBuilder.Parameters.Add($"unit{index}", rows[index].Value);
        }

        const string target = MappingTable;
        queryBuilder.AppendLine($"INSERT INTO {target} ([SourceValue], [MeasuredUnit], [Factor])");
        queryBuilder.AppendLine("SELECT candidate.SourceValue, candidate.MeasuredUnit, 1");
        queryBuilder.AppendLine(
            $"FROM (VALUES {string.Join(", ", values)}) AS candidate(SourceValue, MeasuredUnit)");
        // NOT EXISTS compares only SourceValue, so a candidate whose source is already mapped is
        // skipped whatever its unit.
        queryBuilder.AppendLine("WHERE NOT EXISTS (");
        queryBuilder.AppendLine($"    SELECT 1 FROM {target} existing");
        queryBuilder.AppendLine("    WHERE existing.[SourceValue] = candidate.SourceValue");
        queryBuilder.AppendLine(")");

        return queryBuilder;
    }
}
