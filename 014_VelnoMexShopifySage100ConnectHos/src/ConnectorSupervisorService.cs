/*
 * Runs the connector pipeline as a hosted background service and lets callers restart it through
 * IConnectorSupervisor. The first run from ExecuteAsync and every RestartAsync call both go
 * through RunPipelineAsync. That method creates a fresh DI scope, runs the IRunOnInit services,
 * sets up change detection, starts each enabled scheduler, and reports every phase to
 * IConnectorRuntimeState. Failures are recorded as a faulted state and are not rethrown, so the
 * host keeps running. Restarts reuse the host stopping token captured in ExecuteAsync.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Runtime;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Scheduling;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Modules;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Scheduler;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Hosting;

public sealed class ConnectorSupervisorService : BackgroundService, IConnectorSupervisor
{
    private readonly IServiceProvider _serviceProvider;
    private readonly IConnectorRuntimeState _runtimeState;
    private readonly ILogger<ConnectorSupervisorService> _logger;
    /// <summary>
    /// The single slot lets only one restart run at a time; ExecuteAsync does not take it, so a
    /// restart can overlap the first run.
    /// </summary>
    private readonly SemaphoreSlim _restartGate = new(1, 1);
    /// <summary>
    /// Stays None until ExecuteAsync runs, so a restart made earlier runs with a token that never
    /// cancels.
    /// </summary>
    private CancellationToken _hostStoppingToken = CancellationToken.None;

    public ConnectorSupervisorService(
        IServiceProvider serviceProvider,
        IConnectorRuntimeState runtimeState,
        ILogger<ConnectorSupervisorService> logger)
    {
        _serviceProvider = serviceProvider;
        _runtimeState = runtimeState;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        _hostStoppingToken = stoppingToken;

        await RunPipelineAsync(stoppingToken);
    }

    public async Task RestartAsync(CancellationToken cancellationToken)
    {
        // The caller's token only limits the wait for the gate; the pipeline itself runs under the
        // host stopping token.
        await _restartGate.WaitAsync(cancellationToken);
        try
        {
            _runtimeState.RecordRestart();

            await RunPipelineAsync(_hostStoppingToken);
        }
        finally
        {
            _restartGate.Release();
        }
    }

    private async Task RunPipelineAsync(CancellationToken cancellationToken)
    {
        _runtimeState.MarkInitializing();

        try
        {
            // The scope is disposed when the try block is left, whether by completion, the early
            // return or an exception.
            await using var scope = _serviceProvider.CreateAsyncScope();
            var provider = scope.ServiceProvider;

            // Each InitAsync is awaited before the next one starts, in the order the container
            // returns them.
            foreach (var runOnInit in provider.GetServices<IRunOnInit>())
            {
                await runOnInit.InitAsync(cancellationToken);
            }

            var changeDetectionModule = provider.GetRequiredService<IChangeDetectionModule>();

            // A false result marks the state faulted with a synthetic exception and returns before
            // any scheduler is started.
            if (!await changeDetectionModule.SetupAsync(cancellationToken))
            {
                _runtimeState.MarkFaulted(
                    "Die Change-Detection konnte nicht eingerichtet werden. Details siehe Anwendungsprotokoll.",
                    new InvalidOperationException("IChangeDetectionModule.SetupAsync returned false."));
                _logger.LogError("Unable to start the ChangeDetection! The administration UI stays available.");
                return;
            }

            var schedulerOptions = provider.GetRequiredService<SchedulerOptions>();

            foreach (var scheduler in provider.GetServices<IChangeTrackingScheduler>())
            {
                // A scheduler disabled by name is skipped with a warning, and the remaining
                // schedulers still start.
                if (schedulerOptions.IsDisabled(scheduler.Name))
                {
                    _logger.LogWarning(
                        "Scheduler '{SchedulerName}' is disabled by configuration and will not be started.",
                        scheduler.Name);
                    continue;
                }

                await scheduler.StartAsync(cancellationToken);
            }

            // Reached only after every enabled scheduler has started.
            _runtimeState.MarkRunning();
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            // Because of the filter, only cancellation of the pipeline's own token counts as a
            // stop; any other OperationCanceledException falls through to the general catch and
            // faults the state.
            _runtimeState.MarkStopped();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "The connector pipeline failed to start. The administration UI stays available.");
            _runtimeState.MarkFaulted(
                "Der Connector konnte nicht gestartet werden. Details siehe Anwendungsprotokoll.", ex);
        }
    }

    public override void Dispose()
    {
        _restartGate.Dispose();
        base.Dispose();
    }
}
