/*
 * Stores and reads the rows that tie change requests to a bulk id in the
 * SC_ChangeRequests_BulkMappings table. Each method builds one SQL statement with SqlQueryBuilder
 * and runs it through the inherited DataContext helpers. InsertAsync writes a batch under one bulk
 * id, GetByBulkIdAsync reads that batch back, and UpdateStateAsync moves the whole batch to a new
 * processing state at once.
 */
using System.Data;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context;

public class ChangeRequestsBulkMappingContext(IDatabaseContext databaseContext, IPrimaryKeyManager primaryKeyManager, IQueryBuilderFactory queryBuilderFactory)
	: DataContext(databaseContext, primaryKeyManager, queryBuilderFactory), IChangeRequestsBulkMappingContext {

	public async Task<IChangeRequestBulkMapping[]> GetByBulkIdAsync(string bulkId) {
		SqlQueryBuilder<ChangeRequestBulkMapping> builder = new();

		builder
			.Select("*")
			.From("[dbo].[SC_ChangeRequests_BulkMappings]")
			.Where(x => x.BulkId, bulkId);

		ChangeRequestBulkMapping[]? changeRequestBulkMappings
			= await GetResultsAsync<ChangeRequestBulkMapping>(builder);

		// A null query result becomes an empty array, so callers get an array even when nothing
		// matches.
		return changeRequestBulkMappings?.ToArray<IChangeRequestBulkMapping>() ?? [];
	}

	public async Task<bool> InsertAsync(string bulkId, IChangeRequestBulkMapping[] mappings) {
		// Overwrites BulkId on the caller's own objects, so the passed mappings still carry the
		// new id after the call.
		mappings.ForEach(m => m.BulkId = bulkId);

		SqlQueryBuilder<ChangeRequestBulkMapping> builder = new();

		builder.InsertParameters("[dbo].[SC_ChangeRequests_BulkMappings]", mappings
			.Select(m => m as ChangeRequestBulkMapping ?? new ChangeRequestBulkMapping {
				ChangeRequestUId = m.ChangeRequestUId, ShopId = m.ShopId, BulkId = m.BulkId,
				ProcessingState = m.ProcessingState, CreatedAt = m.CreatedAt })
			.ToArray());

		int rowsAffected = await ExecuteAsync(builder);

		// Returns true only when every mapping produced one row; for example, five mappings with
		// four rows affected gives false.
		return rowsAffected == mappings.Length;
	}

	public async Task<bool> UpdateStateAsync(string bulkId, ConnectivityProcessingState processingState) {
		SqlQueryBuilder<ChangeRequestBulkMapping> builder = new();

		builder
			.Update("[dbo].[SC_ChangeRequests_BulkMappings]")
			.SetValues(x => x.ProcessingState, processingState)
			.Where(x => x.BulkId, bulkId);

		int rowsAffected = await ExecuteAsync(builder);

		// Changes every row of the bulk in one statement, and returns false when no row carries
		// that bulk id.
		return rowsAffected > 0;
	}
}
