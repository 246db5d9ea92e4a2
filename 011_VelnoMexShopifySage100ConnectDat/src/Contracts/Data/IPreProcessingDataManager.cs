/*
 * Contract for scheduling change tracking work, cancellable through the token.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Contracts.Data;

public interface IPreProcessingDataManager
{
    Task ScheduleChangeTrackingAsync(CancellationToken cancellationToken);
}
