namespace VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Scheduling;

/// <summary>
/// Responsible to wait a predefined amount of time, depending on the 'Waiting Method' in a repetitive manner
/// and process pending operations (change tracking messages).
/// </summary>
public interface IChangeTrackingScheduler
{
    /// <summary>
    /// Starts the scheduler.
    /// </summary>
    /// <param name="cancellationToken">Token to cancel loop iteration because something bad happened.</param>
    Task StartAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Stable identity of this scheduler - the class name by default.
    /// </summary>
    string Name => GetType().Name;

    /// <summary>
    /// This scheduler's own default pass interval - null (default) for schedulers without
    /// a fixed pass rhythm.
    /// </summary>
    TimeSpan? DefaultInterval => null;
}
