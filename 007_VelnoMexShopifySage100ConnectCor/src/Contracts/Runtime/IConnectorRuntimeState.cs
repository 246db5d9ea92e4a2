namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Runtime;

/// <summary>
/// The lifecycle state of the connector's background work.
/// </summary>
public enum ConnectorRunState
{
    /// <summary>
    /// The background work has not started.
    /// </summary>
    NotStarted = 0,

    /// <summary>
    /// The work is initializing, for example empty data warehouse tables are being created.
    /// </summary>
    Initializing = 1,

    /// <summary>
    /// The work is running and processing change detection requests.
    /// </summary>
    Running = 2,

    /// <summary>
    /// The work faulted with an exception. A supervised connector may schedule the work to be retried.
    /// </summary>
    Faulted = 3,

    /// <summary>
    /// The background work has ended.
    /// </summary>
    Stopped = 4
}

/// <summary>
/// Observes the lifecycle state of the connector's background work.
/// </summary>
/// <remarks>
/// Reads and writes may happen concurrently, the state therefore only provides the
/// most recent state rather than a guaranteed transition timeline.
/// </remarks>
public interface IConnectorRuntimeState
{
    ConnectorRunState State { get; }

    /// <summary>
    /// A short description of the failure while the state is <see cref="ConnectorRunState.Faulted"/>.
    /// </summary>
    string? FaultMessage { get; }

    /// <summary>
    /// The detail message of the exception while the state is <see cref="ConnectorRunState.Faulted"/>.
    /// </summary>
    string? FaultDetail { get; }

    /// <summary>
    /// The timestamp of the most recent state change.
    /// </summary>
    DateTime ChangedAt { get; }

    /// <summary>
    /// The amount of times the connector performed a restart after the initial start.
    /// </summary>
    int RestartCount { get; }

    void MarkInitializing();

    void MarkRunning();

    void MarkFaulted(string message, Exception exception);

    void MarkStopped();

    void RecordRestart();
}
