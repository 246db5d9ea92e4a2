/*
 * Loads the shop-object relations for one model name. It uses a prebuilt SqlCommand from
 * ShopObjectRelationCommandBuilder instead of the query builder. The command is run into a
 * DataTable, and each row is wrapped in a ShopObjectRelation, so column mapping happens in that
 * class's row constructor.
 */
using Microsoft.Data.SqlClient;
using VelnoMex.Shopify.Sage100Connect.Data.Context.CommandBuilders;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context
{
	public class ShopObjectRelationContext : DataContext, IShopObjectRelationContext
	{
		public ShopObjectRelationContext(IDatabaseContext databaseContext, IPrimaryKeyManager primaryKeyManager, IQueryBuilderFactory queryBuilderFactory) : base(databaseContext, primaryKeyManager, queryBuilderFactory) { }

		public async Task<IShopObjectRelation[]> GetShopObjectRelationsAsync(string modelName)
		{
			// The command, including its modelName filter, is built by
			// ShopObjectRelationCommandBuilder.
			SqlCommand cmd = ShopObjectRelationCommandBuilder.GetShopObjectRelations(modelName);

			var data = await StaticSqlHelper.GetDataTableAsync(this.DatabaseContext, cmd, false);
			var results = new List<IShopObjectRelation>();

			// One relation is made per row, in the row order the command returns. A result with no
			// rows gives an empty array.
			foreach (System.Data.DataRow row in data.Rows)
			{
				results.Add(new ShopObjectRelation(row));
			}

			return results.ToArray();
		}
	}
}
