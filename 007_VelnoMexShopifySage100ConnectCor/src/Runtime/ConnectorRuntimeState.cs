/*
 * Tracks the connector's lifecycle in one object that any thread may read: each Mark call replaces
 * the state, sets or clears the fault text and stamps the change time, while RecordRestart only
 * counts restarts. Every read and write takes the same lock, so no reader sees half a transition,
 * though reading several properties one after another can mix two transitions.
 */
using System.Threading;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Runtime;

namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk.Runtime;

public sealed class ConnectorRuntimeState : IConnectorRuntimeState
{
    private readonly System.Threading.Lock _gate = new();
    private ConnectorRunState _state;
    /// <summary>
    /// Holds the construction time until the first change, while _state starts at the enum's
    /// default value.
    /// </summary>
    private DateTime _changedAt = DateTime.UtcNow;
    private string? _faultMessage;
    private string? _faultDetail;
    private int _restartCount;

    public ConnectorRunState State { get { using var _ = _gate.EnterScope(); return _state; } }
    public string? FaultMessage { get { using var _ = _gate.EnterScope(); return _faultMessage; } }
    public string? FaultDetail { get { using var _ = _gate.EnterScope(); return _faultDetail; } }
    public DateTime ChangedAt { get { using var _ = _gate.EnterScope(); return _changedAt; } }
    public int RestartCount { get { using var _ = _gate.EnterScope(); return _restartCount; } }

    public void MarkInitializing() => Transition(ConnectorRunState.Initializing);
    public void MarkRunning() => Transition(ConnectorRunState.Running);
    /// <summary>
    /// FaultDetail is the exception message followed by the full exception text, which repeats that
    /// message.
    /// </summary>
    public void MarkFaulted(string message, Exception exception) => Transition(ConnectorRunState.Faulted, message, $"{exception.Message}{Environment.NewLine}{exception}");
    public void MarkStopped() => Transition(ConnectorRunState.Stopped);

    public void RecordRestart()
    {
        using var _ = _gate.EnterScope();
        // A restart leaves the state and fault text unchanged and only moves the count and change
        // time.
        _restartCount++;
        _changedAt = DateTime.UtcNow;
    }

    private void Transition(ConnectorRunState state, string? faultMessage = null, string? faultDetail = null)
    {
        using var _ = _gate.EnterScope();
        _state = state;
        // Transitions other than MarkFaulted pass null here, clearing fault text left from an
        // earlier fault.
        _faultMessage = faultMessage;
        _faultDetail = faultDetail;
        _changedAt = DateTime.UtcNow;
    }
}
