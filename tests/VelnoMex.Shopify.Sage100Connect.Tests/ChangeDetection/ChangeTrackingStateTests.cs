/*
 * Tests how the change-tracking module and domain drive the per-model tracking state. The tests
 * check which pending model is picked next, how finishing a model moves its last version to the
 * target, and that setup retries a failed read of the trackings. The manager, definition manager,
 * validator and activation manager are NSubstitute substitutes. Constructor dependencies that a
 * test does not reach are passed as null. Models get their priority from a ConfigurationData built
 * in the test.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Contracts.Activation;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Contracts.Setup;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Domain;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Model;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Setup;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Database;
using Microsoft.Extensions.Logging.Abstractions;
using NSubstitute;

namespace VelnoMex.Shopify.Sage100Connect.Tests.ChangeDetection;

public class ChangeTrackingStateTests
{
    /// <summary>
    /// Every tracking runs from version 4 to 9, so a finished model must end with last version 9.
    /// </summary>
    private static ChangeTracking Tracking(string model, ConnectivityProcessingState state) =>
        new() { ModelName = model, ProcessingDescription = "", ProcessingState = state, LastChangeTrackingVersion = 4, TargetChangeTrackingVersion = 9 };

    private static Task<string?> PickAsync(params ChangeTracking[] trackings)
    {
        // Price is Low, Stock Middle and Article High. Picking follows this priority, not the
        // order of the trackings passed in.
        var configuration = new ConfigurationData
        {
            SynchronizedModels = new[] { ("Price", ConnectivityModelPriority.Low), ("Stock", ConnectivityModelPriority.Middle), ("Article", ConnectivityModelPriority.High) }
                .Select(x => new SynchronizedModel { ClassName = x.Item1, ModelPriority = x.Item2, ProcessingPriority = new() }).ToList()
        };
        var manager = Substitute.For<IChangeTrackingManager>();
        manager.GetChangeTrackingsAsync().Returns(trackings.ToList());
        // Only the configuration and the tracking manager are given, which is all
        // GetPendingModelNameAsync uses here.
        var module = new ChangeTrackingModule(null!, null!, null!, new Lazy<IConfigurationData>(() => configuration), manager, null!, null!);
        return module.GetPendingModelNameAsync(CancellationToken.None);
    }

    [Fact]
    public async Task PendingModelsArePickedByModelPriorityAndNoneWhileOneIsInProgress()
    {
        // With all three models pending, the High model Article wins.
        Assert.Equal("Article", await PickAsync(Tracking("Price", ConnectivityProcessingState.Pending), Tracking("Stock", ConnectivityProcessingState.Pending), Tracking("Article", ConnectivityProcessingState.Pending)));
        // With Article finished, the best remaining pending model is Stock (Middle).
        Assert.Equal("Stock", await PickAsync(Tracking("Price", ConnectivityProcessingState.Pending), Tracking("Stock", ConnectivityProcessingState.Pending), Tracking("Article", ConnectivityProcessingState.Finished)));
        Assert.Equal("Price", await PickAsync(Tracking("Price", ConnectivityProcessingState.Pending), Tracking("Article", ConnectivityProcessingState.Finished)));
        // One model in progress blocks every pick, even though Price is still pending.
        Assert.Null(await PickAsync(Tracking("Price", ConnectivityProcessingState.Pending), Tracking("Article", ConnectivityProcessingState.InProgress)));
        // With no pending model the result is null.
        Assert.Null(await PickAsync(Tracking("Price", ConnectivityProcessingState.Finished)));
    }

    [Fact]
    public async Task FinishingAModelMovesItsLastVersionToTheTarget()
    {
        var tracking = Tracking("Article", ConnectivityProcessingState.InProgress);
        var manager = Substitute.For<IChangeTrackingManager>();
        manager.GetChangeTrackingAsync("Article").Returns(tracking);
        // Only the tracking manager is set; the other dependencies stay null.
        var domain = new ChangeTrackingDomain(null!, null!, NullLogger<ChangeTrackingDomain>.Instance, null!, null!, null!, null!, manager, null!);

        // Setting InProgress must leave the versions alone, as the next line checks.
        await domain.SetChangeTrackingStateAsync("Article", ConnectivityProcessingState.InProgress, "running");
        await manager.DidNotReceiveWithAnyArgs().UpdateLastChangeTrackingVersionAsync(default!, default);
        await domain.SetChangeTrackingStateAsync("Article", ConnectivityProcessingState.Finished, "done");

        // Finishing writes the target version 9 as the last version. This write comes after the
        // InProgress update and before the Finished state is stored, in exactly this order.
        Received.InOrder(() =>
        {
            manager.UpdateChangeTrackingProcessingStateAsync(tracking, ConnectivityProcessingState.InProgress, "running");
            manager.UpdateLastChangeTrackingVersionAsync(tracking, 9);
            manager.UpdateChangeTrackingProcessingStateAsync(tracking, ConnectivityProcessingState.Finished, "done");
        });
    }

    [Fact]
    public async Task SetupIsRetriedWhenReadingTheChangeTrackingsFailsOnce()
    {
        var manager = Substitute.For<IChangeTrackingManager>();
        // The first read of the trackings throws a TimeoutException and the second returns an
        // empty list.
        manager.GetChangeTrackingsAsync().Returns(Task.FromException<List<ChangeTracking>>(new TimeoutException()), Task.FromResult(new List<ChangeTracking>()));
        var definitions = Substitute.For<IChangeTrackingDefinitionManager>();
        definitions.GetChangeTrackingDefinitionsAsync().Returns(new List<ChangeTrackingDefinition>());
        var validator = Substitute.For<IChangeDetectionSetupValidator>();
        // The validator accepts any setup, so a failure can only come from the read.
        validator.IsSetupValidAsync(default!).ReturnsForAnyArgs(true);
        var setup = new ChangeTrackingSetup(NullLogger<ChangeTrackingSetup>.Instance, new Lazy<IConfigurationData>(() => new ConfigurationData()), manager, validator,
            Substitute.For<IChangeTrackingActivationManager>(), definitions, []);

        // Setup must retry the failed read once and finish set up, with exactly two reads.
        await setup.SetupAsync(CancellationToken.None);

        Assert.True(setup.IsSetup);
        await manager.Received(2).GetChangeTrackingsAsync();
    }
}
