/*
 * Returns the metafield mapping rows for a model name, keeping each model's result in memory for
 * one minute. One semaphore serializes every call, so on a miss a single SQL query runs while
 * other callers, for any model, wait; on a hit the stored array comes back without touching the
 * database. Model-name keys ignore case.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context;

using System.Collections.Generic;

using VelnoMex.Shopify.Sage100Connect.Data.Context.CommandBuilders;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// SQL-backed metafield mapping context.
/// </summary>
public sealed class MetafieldMappingContext : DataProvider, IMetafieldMappingContext
{
    /// <summary>
    /// Keys compare ordinally ignoring case, so "Item" and "ITEM" share one cache entry and one
    /// query.
    /// </summary>
    private readonly Dictionary<string, CachedCatalogue> _catalogueByModel =
        new(StringComparer.OrdinalIgnoreCase);

    private readonly SemaphoreSlim _semaphore = new(1, 1);

    public MetafieldMappingContext(
        IDatabaseContext databaseContext,
        IQueryBuilderFactory queryBuilderFactory)
        : base(databaseContext, queryBuilderFactory)
    {
    }

    public async Task<IReadOnlyList<MetafieldMapping>> GetMappingsAsync(string modelName)
    {
        // The lock is held across the lookup and the query, so two concurrent misses for the same
        // model cannot both hit the database.
        await _semaphore.WaitAsync();
        try
        {
            // An entry is fresh only while ReadAt plus one minute is later than now: one read 59
            // seconds ago is returned, one read 61 seconds ago is reloaded.
            if (_catalogueByModel.TryGetValue(modelName, out var cached)
                && cached.ReadAt + CacheLifetime > DateTime.Now)
            {
                return cached.Mappings;
            }

            var builder = MetafieldMappingCommandBuilder.BuildSelectMappings(
                QueryBuilderFactory.GetSqlBuilder(),
                modelName);

            // A null result becomes an empty array, and that empty array is cached too, so a model
            // with no mappings is not re-queried within the minute.
            var mappings = (await GetResultsAsync<MetafieldMapping>(builder) ?? Array.Empty<MetafieldMapping>()).ToArray();
            _catalogueByModel[modelName] = new CachedCatalogue(DateTime.Now, mappings);

            return mappings;
        }
        finally
        {
            // Releasing in finally keeps a failed query from leaving the semaphore held and
            // blocking every later call.
            _semaphore.Release();
        }
    }

    private static readonly TimeSpan CacheLifetime = TimeSpan.FromMinutes(1);

    private sealed record CachedCatalogue(
        DateTime ReadAt,
        IReadOnlyList<MetafieldMapping> Mappings);
}
