/*
 * Stores and retrieves processing error records in one table, keyed by ProcessingErrorUId. Lookups
 * can go by id, by model name, shop and ERP key, as a batch of retry errors, or as the newest
 * errors. Writes insert one or many records, update the retry-related fields, or delete by id. The
 * write methods report success by comparing the affected row count with the number of records they
 * meant to touch.
 */
using System;
using System.Collections.Generic;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Processing;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context;

/// <summary>
/// Database context for <c>SC_ProcessingErrors</c> read/write: lookup by id or model key,
/// retry and recent lists, single and bulk insert, update and delete.
/// </summary>
public class ProcessingErrorContext : DataContext, IProcessingErrorContext
{
	public ProcessingErrorContext(
		IDatabaseContext databaseContext,
		IPrimaryKeyManager primaryKeyManager,
		IQueryBuilderFactory queryBuilderFactory)
		: base(databaseContext, primaryKeyManager, queryBuilderFactory)
	{
	}

	public async Task<IProcessingError?> GetAsync(Guid errorUId)
	{
		SqlQueryBuilder<ProcessingError> queryBuilder = this.QueryBuilderFactory.GetSqlBuilder<ProcessingError>();

		queryBuilder
			.Select("*")
			.From("[dbo].[SC_ProcessingErrors]")
			.Where(x => x.ProcessingErrorUId, errorUId);

		return await this.GetFirstResultAsync<ProcessingError>(queryBuilder);
	}

	public async Task<IProcessingError?> GetByModelKeyAsync(string modelName, short shopId, string erpPrimaryKey)
	{
		// Where several errors share the key, TOP 1 with ascending CreatedAt returns the oldest
		// one, and NOLOCK reads without waiting on locks.
		const string query = """
			SELECT TOP 1 *
			FROM [dbo].[SC_ProcessingErrors] WITH(NOLOCK)
			WHERE [ModelName] = @modelName AND [ShopId] = @shopId AND [ErpPrimaryKey] = @erpPrimaryKey
			ORDER BY [CreatedAt] ASC
			""";

		return await this.GetFirstResultAsync<ProcessingError>(query, new { modelName, shopId, erpPrimaryKey });
	}

	public async Task<IProcessingError[]> GetRetryErrorsAsync(int limit)
	{
		SqlQueryBuilder<ProcessingError> queryBuilder = this.QueryBuilderFactory.GetSqlBuilder<ProcessingError>();

		// No ordering is set, so when more retry errors exist than the limit, the server decides
		// which ones come back.
		queryBuilder
			.Select("*", limit)
			.From("[dbo].[SC_ProcessingErrors]")
			.Where(x => x.ErrorType, ProcessingErrorType.Retry);

		ProcessingError[]? results = await this.GetResultsAsync<ProcessingError>(queryBuilder);

		return results?.ToArray<IProcessingError>() ?? [];
	}

	public async Task<IProcessingError[]> GetRecentAsync(int limit)
	{
		// TOP takes the limit as a parameter, and descending CreatedAt puts the newest errors
		// first.
		const string query = "SELECT TOP (@limit) * FROM [dbo].[SC_ProcessingErrors] WITH(NOLOCK) ORDER BY [CreatedAt] DESC";

		ProcessingError[]? results = await this.GetResultsAsync<ProcessingError>(query, new { limit });

		return results?.ToArray<IProcessingError>() ?? [];
	}

	public async Task<bool> InsertAsync(IProcessingError processingError)
	{
		// The cast throws InvalidCastException for an IProcessingError that is not a
		// ProcessingError.
		SqlQueryBuilder<ProcessingError> queryBuilder = this.QueryBuilderFactory.GetSqlBuilder<ProcessingError>((ProcessingError)processingError);

		queryBuilder.Insert("[dbo].[SC_ProcessingErrors]");

		int result = await this.ExecuteAsync(queryBuilder);

		return result == 1;
	}

	public async Task<bool> InsertBulkAsync(IProcessingError[] processingErrors)
	{
		// ToList forces the Cast, so an element that is not a ProcessingError throws before
		// anything is written.
		List<ProcessingError> typedErrors = processingErrors.Cast<ProcessingError>().ToList();

		BulkSqlQueryBuilder<ProcessingError> queryBuilder =
			this.QueryBuilderFactory.GetBulkBuilder("[dbo].[SC_ProcessingErrors]", typedErrors);

		queryBuilder.Insert();

		int result = await this.ExecuteAsync(queryBuilder);

		// Success means every record in the array produced one affected row.
		return result == processingErrors.Length;
	}

	public async Task<bool> UpdateAsync(IProcessingError processingError)
	{
		SqlQueryBuilder<ProcessingError> queryBuilder = this.QueryBuilderFactory.GetSqlBuilder<ProcessingError>();

		// Only these five columns are written, so fields such as ErrorType or ModelName keep their
		// stored values.
		queryBuilder
			.Update("[dbo].[SC_ProcessingErrors]")
			.SetValues(x => x.BulkOrderId, processingError.BulkOrderId)
			.SetValues(x => x.LastRetry, processingError.LastRetry)
			.SetValues(x => x.Message, processingError.Message)
			.SetValues(x => x.Retries, processingError.Retries)
			.SetValues(x => x.BulkId, processingError.BulkId)
			.Where(x => x.ProcessingErrorUId, processingError.ProcessingErrorUId);

		int result = await this.ExecuteAsync(queryBuilder);

		return result == 1;
	}

	public async Task<bool> DeleteAsync(IProcessingError processingError)
	{
		// Delegates to the id overload, so only the record's ProcessingErrorUId matters.
		return await this.DeleteAsync(processingError.ProcessingErrorUId);
	}

	public async Task<bool> DeleteAsync(Guid processingErrorUId)
	{
		SqlQueryBuilder<ProcessingError> queryBuilder = this.QueryBuilderFactory.GetSqlBuilder<ProcessingError>();

		queryBuilder
			.Delete("[dbo].[SC_ProcessingErrors]")
			.Where(x => x.ProcessingErrorUId, processingErrorUId);

		int result = await this.ExecuteAsync(queryBuilder);

		// Returns false when no row had the id, for example after the row was already deleted.
		return result == 1;
	}
}
