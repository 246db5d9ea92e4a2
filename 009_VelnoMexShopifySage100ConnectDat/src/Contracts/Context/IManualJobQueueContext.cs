namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context
{
    using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model.Jobs;

    /// <summary>
    /// Queue of on-demand maintenance jobs.
    /// </summary>
    public interface IManualJobQueueContext
    {
        Task<Guid> EnqueueAsync(ManualJobRequest request, CancellationToken cancellationToken);

        /// <summary>Whether a job of <paramref name="jobKind"/> is currently open.</summary>
        Task<bool> HasOpenJobAsync(string jobKind, CancellationToken cancellationToken);

        /// <summary>The most recent jobs, for the run history on the jobs page.</summary>
        Task<IReadOnlyList<ManualJobRow>> GetRecentAsync(int count, CancellationToken cancellationToken);

        /// <summary>Claims the next pending job, or null when there is none.</summary>
        Task<ManualJobRow?> ClaimNextAsync(CancellationToken cancellationToken);

        /// <summary>Settles a claimed job with its outcome.</summary>
        Task CompleteAsync(Guid jobUId, ManualJobExecutionResult result, CancellationToken cancellationToken);

        /// <summary>Retention pass – deletes jobs older than the given number of days.</summary>
        Task<int> DeleteOutdatedAsync(int retentionInDays, CancellationToken cancellationToken);
    }
}
