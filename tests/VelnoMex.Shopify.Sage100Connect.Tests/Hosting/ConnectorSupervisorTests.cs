/*
 * Exercises ConnectorSupervisorService.RestartAsync over a service provider filled with
 * substitutes: one init step, one change-detection module, and two named schedulers whose
 * StartAsync records their name in _started. The outcome is read from the ConnectorRuntimeState
 * given to the supervisor, which holds its run state, restart count and fault message.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using NSubstitute;
using NSubstitute.ExceptionExtensions;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Runtime;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Runtime;
using VelnoMex.Shopify.Sage100Connect.Hosting;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Scheduling;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Modules;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Scheduler;

namespace VelnoMex.Shopify.Sage100Connect.Tests.Hosting;

public sealed class ConnectorSupervisorTests
{
    private readonly List<string> _started = [];

    /// <summary>
    /// setupSucceeds is what the module's SetupAsync returns, initFailure makes InitAsync throw,
    /// and disabled lists scheduler names added to SchedulerOptions.Disabled.
    /// </summary>
    private (ConnectorSupervisorService Supervisor, IConnectorRuntimeState State) Build(
        bool setupSucceeds = true, Exception? initFailure = null, params string[] disabled)
    {
        var services = new ServiceCollection();
        var init = Substitute.For<IRunOnInit>();
        if (initFailure is not null)
            init.InitAsync(default).ThrowsAsyncForAnyArgs(initFailure);
        services.AddSingleton(init);
        var module = Substitute.For<IChangeDetectionModule>();
        module.SetupAsync(default).ReturnsForAnyArgs(setupSucceeds);
        services.AddSingleton(module);
        foreach (string name in new[] { "OrderScheduler", "PriceUpdateScheduler" })
        {
            var scheduler = Substitute.For<IChangeTrackingScheduler>();
            scheduler.Name.Returns(name);
            // The callback runs on each call, so _started shows which schedulers were started and
            // in what order.
            scheduler.StartAsync(default).ReturnsForAnyArgs(_ => { _started.Add(name); return Task.CompletedTask; });
            services.AddSingleton(scheduler);
        }
        var options = new SchedulerOptions();
        options.Disabled.UnionWith(disabled);
        services.AddSingleton(options);

        var state = new ConnectorRuntimeState();
        return (new ConnectorSupervisorService(services.BuildServiceProvider(), state, NullLogger<ConnectorSupervisorService>.Instance), state);
    }

    [Fact]
    public async Task Pipeline_starts_the_enabled_schedulers_and_counts_restarts()
    {
        // The disabled name is given in lowercase, so seeing only OrderScheduler start shows the
        // match ignores case.
        var (supervisor, state) = Build(disabled: "priceupdatescheduler");

        await supervisor.RestartAsync(CancellationToken.None);

        Assert.Equal(ConnectorRunState.Running, state.State);
        Assert.Equal(["OrderScheduler"], _started);
        // One RestartAsync call is counted as one restart.
        Assert.Equal(1, state.RestartCount);
    }

    [Fact]
    public async Task A_failed_setup_or_init_leaves_the_pipeline_faulted_without_schedulers()
    {
        var (refused, refusedState) = Build(setupSucceeds: false);
        await refused.RestartAsync(CancellationToken.None);
        Assert.Equal(ConnectorRunState.Faulted, refusedState.State);

        var (throwing, throwingState) = Build(initFailure: new InvalidOperationException("no database"));
        await throwing.RestartAsync(CancellationToken.None);
        Assert.Equal(ConnectorRunState.Faulted, throwingState.State);
        Assert.NotNull(throwingState.FaultMessage);

        // _started is shared by both builds in this test, so one empty list shows that neither a
        // false setup result nor an exception from init starts any scheduler.
        Assert.Empty(_started);
    }
}
