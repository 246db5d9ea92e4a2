namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context
{
    using Sdk.Model.Dashboard;

    public interface IDashboardContext
    {
        Task<IReadOnlyList<ChangeRequestSummaryRow>> GetChangeRequestSummaryAsync(CancellationToken cancellationToken);
        Task<IReadOnlyList<ProcessingErrorSummaryRow>> GetProcessingErrorSummaryAsync(CancellationToken cancellationToken);
        Task<IReadOnlyList<ChangeTrackingStateRow>> GetChangeTrackingStateAsync(CancellationToken cancellationToken);

        /// <summary>Per-table row counts of the primary key tables; <paramref name="exact"/> selects an exact count over an estimate.</summary>
        Task<IReadOnlyList<PrimaryKeyTableCountRow>> GetPrimaryKeyTableCountsAsync(bool exact, CancellationToken cancellationToken);
    }
}
