/*
 * Loads the country-of-origin mappings into a case-insensitive dictionary from source value to
 * upper-cased country code, so that callers can look up raw values regardless of case.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.CommandBuilders;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context;

/// <summary>
/// Reads the country-of-origin mappings. No primary key manager.
/// </summary>
public sealed class CountryOfOriginMappingContext : DataProvider, ICountryOfOriginMappingContext
{
    public CountryOfOriginMappingContext(
        IDatabaseContext databaseContext,
        IQueryBuilderFactory queryBuilderFactory) : base(databaseContext, queryBuilderFactory)
    {
    }

    public async Task<IReadOnlyDictionary<string, string>> GetMappingsAsync()
    {
        var rows = await GetResultsAsync<CountryOfOriginRow>(
            CountryOfOriginMappingCommandBuilder.BuildSelectMappings(QueryBuilderFactory.GetSqlBuilder()));

        var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        // A null query result is treated as no rows, so the method returns an empty map instead of
        // failing.
        if (rows is null)
        {
            rows = [];
        }

        foreach (var row in rows)
        {
            // First entry wins on (case-insensitive) duplicate SourceValues.
            map.TryAdd(row.SourceValue, row.CountryCode.ToUpperInvariant());
        }

        return map;
    }

    private sealed record CountryOfOriginRow(string SourceValue, string CountryCode);
}
