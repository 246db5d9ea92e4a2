/*
 * Reads the image files tracked for a shop and writes back their last write time and length.
 * GetTrackedPathsAsync returns rows that carry the Mandant and Quelle keys, and WriteStatesAsync
 * matches on those same keys. A caller can therefore read the rows, set new time and length
 * values, and write the same rows back. Both methods build their SQL with the injected query
 * builder factory and run it through the DataContext helpers.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Media;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context;

/// <summary>
/// Concrete Dapper implementation of <see cref="IImageFileStateContext"/>. The
/// service decides what to write.
/// </summary>
public class ImageFileStateContext
(
	IDatabaseContext databaseContext,
	IPrimaryKeyManager primaryKeyManager,
	IQueryBuilderFactory queryBuilderFactory
)
	: Sdk.Context.DataContext(databaseContext, primaryKeyManager, queryBuilderFactory),
		IImageFileStateContext
{
	/// <summary>
	/// Number of rows processed per chunk; each row is written by its own UPDATE.
	/// </summary>
	private const int WriteChunkSize = 500;

	/// <inheritdoc />
	public async Task<ImageFileStateRow[]> GetTrackedPathsAsync(short shopId)
	{
		var builder = QueryBuilderFactory.GetSqlBuilder();

		// The shop id is mapped to a Mandant through SC_Config_Shops, and files whose UnassignedAt
		// is set are left out, so only files that are still assigned come back.
		builder
			.Select(
				"F.Mandant, F.Quelle, F.FileLastWriteAt, F.FileLength"
			)
			.From("SC_PreCalc_ImageFiles F", noLock: true)
			.AppendLine("INNER JOIN SC_Config_Shops S (NOLOCK)")
			.AppendLine("ON S.Mandant = F.Mandant")
			.AppendLine("WHERE S.ShopId = @ShopId")
			.AppendLine("AND F.UnassignedAt IS NULL");

		builder
			.Parameters.Add("ShopId", shopId);

		// A null result becomes an empty array, so callers never receive null.
		return await GetResultsAsync<ImageFileStateRow>(builder)
			?? [];
	}

	/// <inheritdoc />
	public async Task<int> WriteStatesAsync(IReadOnlyCollection<ImageFileStateRow> rows)
	{
		// Sums the row counts of every UPDATE; an empty collection runs no statement and returns
		// 0.
		int affected = 0;
		
		foreach (var chunk in rows.Chunk(WriteChunkSize))
		{
			for (int i = 0; i < chunk.Length; i++)
			{
				var row = chunk[i];
				
				var builder = QueryBuilderFactory.GetSqlBuilder();

				// Each row gets a fresh builder, so the index suffix only varies the parameter
				// names; a row whose Mandant and Quelle match nothing adds 0 to the total.
				builder
					.AppendLine("UPDATE SC_PreCalc_ImageFiles")
					.AppendLine($"SET FileLastWriteAt = @LastWrite{i}, FileLength = @Length{i}")
					.AppendLine($"WHERE Mandant = @Mandant{i} AND Quelle = @Quelle{i}");

				builder
					.Parameters.Add($"LastWrite{i}", row.FileLastWriteAt);

				builder
					.Parameters.Add($"Length{i}", row.FileLength);
				
				builder
					.Parameters.Add($"Mandant{i}", row.Mandant);
				
				builder
					.Parameters.Add($"Quelle{i}", row.Quelle);

				affected += await ExecuteAsync(builder);
			}
		}

		return affected;
	}
}
