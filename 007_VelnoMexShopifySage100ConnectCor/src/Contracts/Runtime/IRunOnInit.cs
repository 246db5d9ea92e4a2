namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Runtime;

/// <summary>
/// Something which has to be initialized once per process start.
/// </summary>
/// <remarks>
/// A hosted service method only runs once per process, while the connector's
/// background work is supervised and may run more than once per process.
/// Work which must not be performed per restart therefore implements this
/// interface rather than being initialized within the restartable work itself.
/// </remarks>
public interface IRunOnInit
{
    /// <summary>
    /// Performs the initialization.
    /// </summary>
    /// <remarks>
    /// Must be idempotent, as the process initializing may not be the first
    /// process to do so. Pending initializations are triggered asynchronously
    /// and their progress can lag behind, observed over approximately one and
    /// a half minutes.
    /// </remarks>
    Task InitAsync(CancellationToken cancellationToken);
}
