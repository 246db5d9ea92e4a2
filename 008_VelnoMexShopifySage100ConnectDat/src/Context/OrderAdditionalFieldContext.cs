/*
 * Reads a shop's configured additional-field source keys and removes journal entries that no
 * longer have a mapping. The key lookup runs inline SQL through GetResultsAsync. The removal takes
 * both its SQL and its parameters from AdditionalFieldJournalCommandBuilder.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.CommandBuilders;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Query;
using System.Data.Common;
using System.Threading.Tasks;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context;

/// <summary>
/// <inheritdoc cref="IOrderAdditionalFieldContext" />
/// </summary>
public sealed class OrderAdditionalFieldContext : DataProvider, IOrderAdditionalFieldContext
{
    public OrderAdditionalFieldContext(
        IDatabaseContext databaseContext,
        IQueryBuilderFactory queryBuilderFactory) : base(databaseContext, queryBuilderFactory)
    {
    }

    public async Task<IReadOnlyList<string>> GetMetafieldKeysAsync(short shopId, string sourceKind)
    {
        // Keys are trimmed before DISTINCT, so ' gift ' and 'gift' come back once as 'gift'. Null,
        // empty and whitespace-only values are excluded, and NOLOCK lets the read see uncommitted
        // rows.
        var sql =
@"SELECT DISTINCT LTRIM(RTRIM([SourceField])) AS SourceField
FROM [dbo].[SC_Config_OrderAdditionalFieldMapping] (NOLOCK)
WHERE [ShopId] = @shopId
  AND [SourceKind] = @sourceKind
  AND [SourceField] IS NOT NULL AND LTRIM(RTRIM([SourceField])) <> ''";
        // The anonymous object's property names supply the @shopId and @sourceKind values.
        var keys = await this.GetResultsAsync<string>(sql, new { shopId, sourceKind });

        // A null result becomes an empty array, so callers always get a list.
        return keys?.ToArray() ?? Array.Empty<string>();
    }

    public Task<int> RemoveJournalEntriesWithoutMappingAsync(short shopId)
    {
        var parameters = AdditionalFieldJournalCommandBuilder.BuildRemoveParameters(shopId);
        // The returned count is whatever ExecuteAsync reports for the builder's statement.
        return this.ExecuteAsync(AdditionalFieldJournalCommandBuilder.BuildRemoveEntriesWithoutMapping(), parameters);
    }
}
