/*
 * Reads every configured shop from the shop configuration table and returns them as IShop, with no
 * filter applied.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context
{
	public class ShopContext : DataContext, IShopContext
	{
		public ShopContext(IDatabaseContext databaseContext, IPrimaryKeyManager primaryKeyManager, IQueryBuilderFactory queryBuilderFactory) : base(databaseContext, primaryKeyManager, queryBuilderFactory) { }

		public async Task<IShop[]> GetShopsAsync()
		{
			SqlQueryBuilder<Shop> queryBuilder = this.QueryBuilderFactory.GetSqlBuilder<Shop>();

			// With no WHERE clause, every row of the table is read.
			queryBuilder
				.Select("*")
				.From("[dbo].[SC_Config_Shops]", true);

			var result = await this.GetResultsAsync<Shop>(queryBuilder);
			// A null result becomes an empty array, so callers never receive null. ToArray<IShop>
			// exposes each Shop through its interface.
			return result?.ToArray<IShop>() ?? Array.Empty<IShop>();
		}
	}

}
