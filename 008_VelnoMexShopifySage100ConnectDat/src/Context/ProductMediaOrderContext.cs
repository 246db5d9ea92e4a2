/*
 * Returns, for each requested product of a shop, the ids of its media in display order.
 * GetOrderedMediaIdsAsync cleans the product ids, removes duplicates and splits them into chunks.
 * ReadChunkAsync then runs one parameterized query per chunk, and the chunk results are merged
 * into one dictionary with ordinal keys. A product with no media still assigned gets no key at
 * all, so callers must treat a missing key as having no media.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Model.Media;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context;

/// <summary>
/// Loads product → ordered media ids for a shop.
/// </summary>
public class ProductMediaOrderContext : DataContext, IProductMediaOrderContext
{
	// Stays well below SQL Server's 2,100-parameter limit so the chunks plan reliably.
	private const int ProductsPerQuery = 500;

	public ProductMediaOrderContext(IDatabaseContext databaseContext, IPrimaryKeyManager primaryKeyManager, IQueryBuilderFactory queryBuilderFactory) : base(databaseContext, primaryKeyManager, queryBuilderFactory) { }

	public async Task<Dictionary<string, string[]>> GetOrderedMediaIdsAsync(short shopId, IReadOnlyCollection<string> productIds)
	{
		// Keys use ordinal comparison, so product ids match exactly, case included.
		var orderByProduct = new Dictionary<string, string[]>(StringComparer.Ordinal);

		// Null, empty and whitespace-only ids are dropped, and duplicates are removed, so each
		// product is queried once.
		var distinctIds = productIds
			.Where(x => !string.IsNullOrWhiteSpace(x))
			.Distinct(StringComparer.Ordinal)
			.ToArray();

		// For example, 1,201 ids give chunks of 500, 500 and 201, so three queries run. An empty
		// input runs no query and returns an empty dictionary.
		foreach (var chunk in distinctIds.Chunk(ProductsPerQuery))
		{
			var orders = await ReadChunkAsync(shopId, chunk);

			foreach (var (productId, mediaIds) in orders)
			{
				// Ids are distinct across chunks, so each key is written only once.
				orderByProduct[productId] = mediaIds;
			}
		}

		return orderByProduct;
	}

	/// <summary>
	/// The IN list placeholders are appended via AppendLine and the values are bound
	/// through Parameters.Add.
	/// </summary>
	private async Task<Dictionary<string, string[]>> ReadChunkAsync(short shopId, string[] productIds)
	{
		// Placeholder names follow position: a chunk of three ids gives @Product0, @Product1 and
		// @Product2. These must stay in step with the parameter names added in the loop below.
		var placeholders = productIds.Select((_, index) => $"@Product{index}").ToArray();
		var queryBuilder = this.QueryBuilderFactory.GetSqlBuilder();

		// Only media whose image row has no UnassignedAt value are returned. The rows are sorted
		// by SortOrder within each product, and ShopifyId breaks ties so that the order stays
		// stable.
		queryBuilder
			.Select("PKM.ProductId, PKM.ShopifyId AS MediaId")
			.From("SC_PrimaryKeys_ProductMedia PKM", true)
			.AppendLine("INNER JOIN SC_PreCalc_ArticleImages AI (NOLOCK)")
			.AppendLine("ON AI.Artikelnummer = PKM.Artikelnummer")
			.AppendLine("AND AI.AuspraegungId = PKM.AuspraegungId")
			.AppendLine("AND AI.Mandant = PKM.Mandant")
			.AppendLine("AND AI.Quelle = PKM.Quelle")
			.AppendLine("WHERE PKM.ShopId = @ShopId")
			.AppendLine("AND PKM.ProductId IN (" + string.Join(", ", placeholders) + ")")
			.AppendLine("AND AI.UnassignedAt IS NULL")
			.AppendLine("ORDER BY PKM.ProductId, AI.SortOrder, PKM.ShopifyId");

		queryBuilder.Parameters.Add("ShopId", shopId);

		for (var i = 0; i < productIds.Length; i++)
		{
			queryBuilder.Parameters.Add($"Product{i}", productIds[i]);
		}

		// A null result is treated as no media for this chunk.
		var entries = await this.GetResultsAsync<ProductMediaOrderEntry>(queryBuilder);

		if (entries is null)
		{
			return new Dictionary<string, string[]>();
		}

		// GroupBy keeps the elements of each group in source order, so the SQL sort order carries
		// through into each media id array.
		return entries
			.GroupBy(entry => entry.ProductId, StringComparer.Ordinal)
			.ToDictionary(
				group => group.Key,
				group =>
					group.Select(entry => entry.MediaId).ToArray(),
				StringComparer.Ordinal);
	}
}
