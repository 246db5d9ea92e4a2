/*
 * Reads and updates per-shop configuration settings through the query builder factory. Listing
 * selects every settings row, and lookup filters by shop and id. The value update goes through the
 * inherited single-row transactional write, which turns the affected row count into a result
 * instead of throwing when no row matches.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context
{
    using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
    using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;
    using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    public sealed class ConfigSettingsAdminContext
        : ConfigWriteContext
        , IConfigSettingsAdminContext
    {
        public ConfigSettingsAdminContext(
            IDatabaseContext databaseContext,
            IQueryBuilderFactory queryBuilderFactory)
            : base(databaseContext, queryBuilderFactory)
        {
        }

        /// <summary>
        /// Sorting by group, then position within the group, then name gives a stable display
        /// order. A null result from the base read becomes an empty array, so callers never get
        /// null.
        /// </summary>
        public async Task<IReadOnlyList<ConfigSettingAdminRow>> GetSettingsAsync(CancellationToken cancellationToken)
        {
            var query = this.QueryBuilderFactory
                .GetSelectBuilder<ConfigSettingAdminRow>("[", "]")
                .Select(false)
                .AppendLine("ORDER BY [Group], [GroupPosition], [Name]");

            return await this.GetResultsAsync<ConfigSettingAdminRow>(query) ?? System.Array.Empty<ConfigSettingAdminRow>();
        }

        public async Task<ConfigSettingAdminRow> FindAsync(short shopId, int id, CancellationToken cancellationToken)
        {
            var query = this.QueryBuilderFactory
                .GetSelectBuilder<ConfigSettingAdminRow>("[", "]")
                .Select(false)
                .Where(x => x.ShopId, "=", shopId)
                .Where(x => x.Id, "=", id);

            return await this.GetFirstResultAsync<ConfigSettingAdminRow>(query, false);
        }

        /// <summary>
        /// Only the Value column is set, and both shop id and setting id are in the filter, so an
        /// id that belongs to another shop matches nothing and the result is NotFound.
        /// </summary>
        public async Task<ConfigWriteResult> UpdateValueAsync(
            short shopId,
            int id,
            string value,
            CancellationToken cancellationToken)
        {
            var query = this.QueryBuilderFactory
                .GetSqlBuilder<ConfigSettingAdminRow>()
                .UpdateParameters("[dbo].[SC_Config_Settings]", new Dictionary<string, object>
                {
                    ["Value"] = value
                })
                .Where(x => x.ShopId, shopId)
                .Where(x => x.Id, id);

            return await this.ExecuteSingleRowAsync(query, cancellationToken);
        }
    }
}
