/*
 * Runs the manual job queue by pairing each operation with one statement from
 * ManualJobCommandBuilder and executing it through the DataProvider helpers. A worker claims the
 * next job with ClaimNextAsync and later reports its outcome with CompleteAsync, using that job's
 * UId. EnqueueAsync, HasOpenJobAsync and GetRecentAsync add or inspect jobs, and
 * DeleteOutdatedAsync purges them by age.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model.Jobs;
using VelnoMex.Shopify.Sage100Connect.Data.Context.CommandBuilders;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context;

/// <summary>
/// Dapper-backed implementation of <see cref="IManualJobQueueContext"/>. All SQL
/// lives in <see cref="ManualJobCommandBuilder"/>.
/// </summary>
public sealed class ManualJobQueueContext : DataProvider, IManualJobQueueContext
{
	/// <inheritdoc />
	public ManualJobQueueContext(
		IDatabaseContext databaseContext,
		IQueryBuilderFactory queryBuilderFactory)
		: base(databaseContext, queryBuilderFactory)
	{
	}

	/// <inheritdoc />
	public async Task<Guid> EnqueueAsync(
		ManualJobRequest request,
		CancellationToken cancellationToken)
	{
		// The first value the enqueue statement yields is returned as the new job's id.
		return await GetFirstResultAsync<Guid>(
			ManualJobCommandBuilder.BuildEnqueue(request));
	}

	/// <inheritdoc />
	public async Task<bool> HasOpenJobAsync(
		string jobKind,
		CancellationToken cancellationToken)
	{
		var rows = await GetResultsAsync<int>(
			ManualJobCommandBuilder.BuildOpenJobExists(jobKind));
		// True only when the existence query returns at least one row; a null or empty result
		// means there is no open job of that kind.
		return rows is { Length: > 0 };
	}

	/// <inheritdoc />
	public async Task<IReadOnlyList<ManualJobRow>> GetRecentAsync(
		int count,
		CancellationToken cancellationToken)
	{
		// A null result becomes an empty list.
		return await GetResultsAsync<ManualJobRow>(
			ManualJobCommandBuilder.BuildRecent(count))
			?? [];
	}

	/// <inheritdoc />
	public async Task<ManualJobRow?> ClaimNextAsync(CancellationToken cancellationToken)
	{
		var rows = await GetResultsAsync<ManualJobRow>(
			ManualJobCommandBuilder.BuildClaimNext());
		// The first returned row is the claimed job; no row, or a null result, means nothing was
		// claimed.
		return rows is { Length: > 0 } ? rows[0] : null;
	}

	/// <inheritdoc />
	public async Task CompleteAsync(
		Guid jobUId,
		ManualJobExecutionResult result,
		CancellationToken cancellationToken)
	{
		await ExecuteAsync(
			ManualJobCommandBuilder.BuildComplete(jobUId, result));
	}

	/// <inheritdoc />
	public async Task<int> DeleteOutdatedAsync(
		int retentionInDays,
		CancellationToken cancellationToken)
	{
		// Returns the affected-row count, which is the number of jobs purged for the given
		// retention.
		return await ExecuteAsync(
			ManualJobCommandBuilder.BuildDeleteOutdated(retentionInDays));
	}
}
