/*
 * Fills and drains the article price update queue. WriteLatestChangesQueueAsync copies the key
 * columns of price list rows that change tracking reports as changed into the queue.
 * ProcessPriceUpdatesAsync hands the queue to a stored procedure one chunk at a time.
 */
using System;
using System.Collections.Generic;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context;

/// <summary>
/// Database context for recalculating article prices: fills the <c>SC_ArticlePriceUpdateQueue</c>
/// from change-tracked price list rows and processes the queue in chunks through a stored procedure.
/// </summary>
public class PriceCalculationContext : DataContext, IPriceCalculationContext
{
	public PriceCalculationContext(
		IDatabaseContext databaseContext,
		IPrimaryKeyManager primaryKeyManager,
		IQueryBuilderFactory queryBuilderFactory)
		: base(databaseContext, primaryKeyManager, queryBuilderFactory)
	{
	}

	public async Task<int> ProcessPriceUpdatesAsync(int chunkSize)
	{
		// chunkSize reaches the procedure as its Count parameter, and the int returned is whatever
		// ExecuteProcedureAsync reports.
		Dictionary<string, object?> parameters = new()
		{
			["Count"] = chunkSize
		};

		return await this.ExecuteProcedureAsync("[dbo].[SC_spProcessArticlePriceUpdateQueue]", parameters);
	}

	public async Task WriteLatestChangesQueueAsync(long currentChangeTrackingVersion, long latestChangeTrackingVersion)
	{
		const string queueSource = "[dbo].[KHKPreislistenArtikel]";

		SqlQueryBuilder queryBuilder = this.QueryBuilderFactory.GetSqlBuilder();

		queryBuilder
			.InsertInto("[dbo].[SC_ArticlePriceUpdateQueue]",
				"Mandant",
				"ListeId",
				"Artikelnummer",
				"AuspraegungId",
				"AbMenge",
				"CreatedAt")
			.Select($"{queueSource}.Mandant, {queueSource}.ListeID, {queueSource}.Artikelnummer, {queueSource}.AuspraegungID, {queueSource}.AbMenge, GETDATE()")
			.From(queueSource)
			.AppendLine("INNER JOIN CHANGETABLE(CHANGES KHKPreislistenArtikel, @LastSyncVersion) AS CT")
			.AppendLine($"ON CT.Mandant = {queueSource}.Mandant")
			.AppendLine($"AND CT.ID = {queueSource}.ID")
			.AppendLine("AND CT.SYS_CHANGE_VERSION <= @TargetSyncVersion");

		// currentChangeTrackingVersion is the inclusive upper bound and
		// latestChangeTrackingVersion is the exclusive lower bound.
		queryBuilder.Parameters.Add("TargetSyncVersion", currentChangeTrackingVersion);
		queryBuilder.Parameters.Add("LastSyncVersion", latestChangeTrackingVersion);

		await this.ExecuteAsync(queryBuilder);
	}
}
