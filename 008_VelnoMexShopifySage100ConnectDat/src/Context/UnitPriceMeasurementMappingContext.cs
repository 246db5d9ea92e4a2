/*
 * Loads the unit-price measurement mappings and source-value lists, each through a fresh SQL
 * builder passed to a command builder, and inserts missing mappings in batches. Lookups come back
 * as a case-insensitive dictionary keyed by source value, and inserts return the sum of what each
 * batch statement reports.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.CommandBuilders;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context;

public sealed class UnitPriceMeasurementMappingContext :
    DataProvider,
    IUnitPriceMeasurementMappingContext
{
    /// <summary>
    /// Each insert statement carries at most this many pairs, so 450 entries become three
    /// statements of 200, 200 and 50.
    /// </summary>
    private const int InsertChunkSize = 200;

    public UnitPriceMeasurementMappingContext(
        IDatabaseContext databaseContext,
        IQueryBuilderFactory queryBuilderFactory) :
        base(databaseContext, queryBuilderFactory)
    { }

    public async Task<IReadOnlyDictionary<string, UnitPriceMeasurementMapping>> GetMappingsAsync()
    {
        var rows = await GetResultsAsync<UnitPriceMeasurementMappingDbRow>(
            UnitPriceMeasurementMappingCommandBuilder.BuildSelectMappings(QueryBuilderFactory.GetSqlBuilder()));

        // Keys that differ only in case collapse into one entry, and TryAdd keeps the first row
        // read while later duplicates are ignored.
        var mappings = new Dictionary<string, UnitPriceMeasurementMapping>(System.StringComparer.OrdinalIgnoreCase);
        // A null result from the query yields an empty dictionary instead of throwing.
        foreach (var row in rows ?? [])
        {
            // The measured unit is stored upper-cased, so callers always see units in one casing
            // regardless of how the database holds them.
            mappings.TryAdd(row.SourceValue, new UnitPriceMeasurementMapping(row.MeasuredUnit.ToUpperInvariant(), row.Factor));
        }
        return mappings;
    }

    public async Task<IReadOnlyCollection<string>> GetConfiguredSourceValuesAsync() =>
        await GetResultsAsync<string>(
            UnitPriceMeasurementMappingCommandBuilder.BuildSelectConfiguredSourceValues(QueryBuilderFactory.GetSqlBuilder())) ?? [];

    public async Task<IReadOnlyCollection<string>> GetErpSourceValuesAsync() =>
        await GetResultsAsync<string>(
            UnitPriceMeasurementMappingCommandBuilder.BuildSelectErpSourceValues(QueryBuilderFactory.GetSqlBuilder())) ?? [];

    public async Task<int> AddMissingMappingsAsync(IReadOnlyDictionary<string, string> unitBySourceValue)
    {
        // An empty input returns zero without opening any database call.
        if (unitBySourceValue.Count == 0)
        {
            return 0;
        }

        var added = 0;
        foreach (var chunk in unitBySourceValue.Chunk(InsertChunkSize))
        {
            // Chunks run one after another, and the count returned from each ExecuteAsync call is
            // summed into the result.
            added += await ExecuteAsync(
                UnitPriceMeasurementMappingCommandBuilder.BuildInsertMissing(QueryBuilderFactory.GetSqlBuilder(), chunk));
        }
        return added;
    }

    private sealed record UnitPriceMeasurementMappingDbRow(string SourceValue, string MeasuredUnit, decimal Factor);
}
