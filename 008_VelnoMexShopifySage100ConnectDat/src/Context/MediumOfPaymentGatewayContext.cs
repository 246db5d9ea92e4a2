/*
 * Lists the trimmed, non-blank payment gateway names mapped for one shop, returning an empty list
 * instead of null.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context
{
    public sealed class MediumOfPaymentGatewayContext : DataProvider, IMediumOfPaymentGatewayContext
    {
        public MediumOfPaymentGatewayContext(IDatabaseContext databaseContext, IQueryBuilderFactory queryBuilderFactory)
            : base(databaseContext, queryBuilderFactory)
        {

        }

        public async Task<IReadOnlyList<string>> GetGatewaysAsync(short shopId)
        {
            // The gateway is trimmed in the filter as well as the output, so whitespace-only
            // values are dropped. The query has no DISTINCT, so duplicate mappings appear
            // repeatedly.
            const string sqlStatement = @"SELECT LTRIM(RTRIM([Gateway])) AS Gateway
FROM [dbo].[SC_Config_MediumOfPaymentGatewayMapping] (NOLOCK)
WHERE [ShopId] = @shopId
  AND [Gateway] IS NOT NULL AND LTRIM(RTRIM([Gateway])) <> ''";

            // The anonymous property name shopId binds to @shopId.
            return await GetResultsAsync<string>(sqlStatement, new { shopId }) ?? System.Array.Empty<string>();
        }
    }
}
