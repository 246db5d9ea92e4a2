/*
 * Runs the stored procedures that prepare and queue product image updates for the shop sync, and
 * looks up ERP keys for product media. Preparation works per shop and product id.
 * ProcessImageUpdateQueueAsync takes no arguments and works on the queue as a whole. The media
 * lookup hands the shared key-reading helper a source table and a definition name.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context
{
	public class ProductMediaContext : DataContext, IProductMediaContext
	{
		public ProductMediaContext(IDatabaseContext databaseContext, IPrimaryKeyManager primaryKeyManager, IQueryBuilderFactory queryBuilderFactory) : base(databaseContext, primaryKeyManager, queryBuilderFactory) { }

		public async Task ProcessImageUpdateQueueAsync()
		{
			string procedure = "[dbo].[SC_updateArticleImageUpdateQueue]";
			// The dictionary stays empty, so the procedure is called with no arguments.
			Dictionary<string, object> parameters = new Dictionary<string, object>();

			await this.ExecuteProcedureAsync(procedure, parameters);
		}

		public async Task PrepareArticlesImagesAsync(short shopId, string[] shopifyIds)
		{
			// Calls run one after another, one per id, each awaited. An empty array makes no call.
			// If one call fails, the loop stops, and ids before it have already been processed.
			foreach (var shopifyId in shopifyIds)
			{
				Dictionary<string, object> parameters = new Dictionary<string, object>()
				{
					["ShopId"] = shopId,
					["ShopifyId"] = shopifyId
				};

				await this.ExecuteProcedureAsync("[dbo].[SC_spPrepareArticleImages]", parameters);
			}
		}

		/// <summary>
		/// Does the same as a single pass of the loop in PrepareArticlesImagesAsync.
		/// </summary>
		public async Task PrepareArticleImagesAsync(short shopId, string shopifyId)
		{
			Dictionary<string, object> parameters = new Dictionary<string, object>()
			{
				["ShopId"] = shopId,
				["ShopifyId"] = shopifyId
			};

			await this.ExecuteProcedureAsync("[dbo].[SC_spPrepareArticleImages]", parameters);
		}

		public async Task<ErpPrimaryKey[]> GetPossibleProductMediaAsync(PrimaryKey primaryKey)
		{
			// Reads the keys from SC_PreCalc_ArticleImages under the "ProductMedia" definition
			// name.
			return await this.GetErpPrimaryKeyAsync(primaryKey, "[dbo].[SC_PreCalc_ArticleImages]", "ProductMedia");
		}
	}
}
