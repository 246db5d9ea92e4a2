/*
 * Runs change tracking setup with cancellation and exposes an IsSetup flag.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Contracts.Setup;

public interface IChangeTrackingSetup
{
    bool IsSetup { get; }

    Task SetupAsync(CancellationToken cancellationToken);
}
