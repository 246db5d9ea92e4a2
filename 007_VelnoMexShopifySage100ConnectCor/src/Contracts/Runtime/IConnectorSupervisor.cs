namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Runtime;

/// <summary>
/// Restarts the connector's background work after a fault.
/// </summary>
public interface IConnectorSupervisor
{
    /// <summary>
    /// Stops the current background work and schedules it to initialize again.
    /// </summary>
    /// <remarks>
    /// The restart is performed asynchronously by a background service, a request having
    /// to restart the work therefore returns as soon as the restart request was submitted.
    /// </remarks>
    Task RestartAsync(CancellationToken cancellationToken);
}
