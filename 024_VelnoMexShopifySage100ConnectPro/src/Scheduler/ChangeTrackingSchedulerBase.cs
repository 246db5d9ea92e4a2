using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Scheduling;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Scheduler;

/// <summary>
/// Responsible to wait a predefined amount of time, depending on the 'Waiting Method' in a repetitive manner
/// and process pending operations (change tracking messages).
/// </summary>
/// <param name="logger">Logging interface</param>
/// <param name="schedulerOptions">Per-scheduler interval and batch-size overrides.</param>
public abstract class ChangeTrackingSchedulerBase(ILogger logger, SchedulerOptions schedulerOptions) : IChangeTrackingScheduler
{
    private readonly SchedulerOptions _schedulerOptions = schedulerOptions;
    private CancellationTokenSource _cancellationTokenSource;

    protected abstract TimeSpan DefaultWaitDelay { get; }

    /// <summary>
    /// Indicates whether the processing loop task is running.
    /// </summary>
    public bool IsRunning => BackgroundTask is { IsCompleted: false, };

    /// <summary>
    /// Starts the processing loop on a background thread. If the task already started (from a previous request, stops that task,
    /// waits for it to stop and then starts again).
    /// </summary>
    /// <param name="cancellationToken">Token to cancel loop iteration because something bad happened.</param>
    public virtual async Task StartAsync(CancellationToken cancellationToken)
    {
        // Execute start attempts strictly one after the other. Without this, concurrent StartAsync
        // calls could each create a CancellationTokenSource / loop task and the later assignments
        // would overwrite _cancellationTokenSource, orphaning the earlier (un-disposed) loop.
        await _startGate.WaitAsync(cancellationToken);
        try
        {
            await StopRunningLoopAsync();

            _cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

            CancellationToken loopToken = _cancellationTokenSource.Token;
            BackgroundTask = Task.Run(async () => await RunTask(loopToken), loopToken);
        }
        finally
        {
            _startGate.Release();
        }
    }

    /// <summary>
    /// Executes <see cref="InternalProcessAsync"/> exactly once, outside the repetitive
    /// <see cref="RunTask"/> loop - and therefore without the repetition delay.
    /// </summary>
    public Task RunOnceAsync(CancellationToken cancellationToken = default)
    {
        return InternalProcessAsync(cancellationToken);
    }

    /// <summary>
    /// Cancels the running loop and then waits for the loop task - but only ever
    /// <see cref="StopTimeout"/>; a pass still running by then is abandoned and ends
    /// after its current cycle. A fault of the abandoned pass is logged.
    /// </summary>
    private async Task StopRunningLoopAsync()
    {
        CancellationTokenSource cancellationTokenSource = _cancellationTokenSource;
        if (cancellationTokenSource is null)
        {
            return;
        }

        Task runningTask = BackgroundTask;
        _cancellationTokenSource = null;
        BackgroundTask = null;
        await cancellationTokenSource.CancelAsync();
        if (runningTask is null)
        {
            cancellationTokenSource.Dispose();
            return;
        }

        if (!ReferenceEquals(await Task.WhenAny(runningTask, Task.Delay(StopTimeout)), runningTask))
        {
            Logger.LogWarning(
                "The previous cycle of '{SchedulerName}' did not end within {StopTimeoutInSeconds} seconds. It is cancelled and will end after its current cycle.",
                SchedulerName,
                StopTimeout.TotalSeconds);

            _ = runningTask.ContinueWith(
                task => Logger.LogError(task.Exception, "The abandoned cycle of '{SchedulerName}' failed.", SchedulerName),
                TaskContinuationOptions.OnlyOnFaulted);

            _ = runningTask.ContinueWith(_ => cancellationTokenSource.Dispose(), TaskScheduler.Default);

            return;
        }

        try
        {
            await runningTask;
        }
        catch (OperationCanceledException)
        {
        }

        cancellationTokenSource.Dispose();
    }

    /// <summary>
    /// How long one <see cref="StartAsync"/> waits for the loop's current cycle before
    /// abandoning it - see 'StopRunningLoopAsync'.
    /// </summary>
    private static readonly TimeSpan StopTimeout = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Serializes the whole stop + start of one <see cref="StartAsync"/> call. Held across
    /// 'StopRunningLoopAsync' itself - not only around the start steps - so a second start
    /// queued behind a still running stop can never start concurrently with it either, and
    /// 'BackgroundTask'/'_cancellationTokenSource' are never changed by two calls at once.
    /// </summary>
    private readonly SemaphoreSlim _startGate = new(1, 1);

    /// <summary>
    /// Gets or sets the background task for the processing loop
    /// </summary>
    protected Task BackgroundTask { get; private set; }

    protected ILogger Logger { get; } = logger;

    protected virtual string SchedulerName => GetType().Name;

    /// <summary>
    /// Stable identity of this scheduler.
    /// </summary>
    public string Name => SchedulerName;

    /// <summary>
    /// This scheduler's own coded default pass interval.
    /// </summary>
    public TimeSpan? DefaultInterval => DefaultWaitDelay;

    protected TimeSpan WaitDelay => _schedulerOptions.ResolveInterval(SchedulerName, DefaultWaitDelay);

    protected virtual int DefaultBatchSize => 0;

    protected int BatchSize => _schedulerOptions.ResolveBatchSize(SchedulerName, DefaultBatchSize);

    /// <summary>
    /// The task that will be background started by the service.
    /// </summary>
    protected virtual async Task RunTask(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                await InternalProcessAsync(cancellationToken);
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, ex.Message);
            }

            await Task.Delay(WaitDelay, cancellationToken);
        }

        Logger.LogWarning("Cancellation requested!");
    }

    protected abstract Task InternalProcessAsync(CancellationToken cancellationToken);
}
