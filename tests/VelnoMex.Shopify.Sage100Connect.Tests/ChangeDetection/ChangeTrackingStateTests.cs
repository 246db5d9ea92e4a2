using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Domain;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Database;
using Microsoft.Extensions.Logging.Abstractions;

namespace VelnoMex.Shopify.Sage100Connect.Tests.ChangeDetection;

public class ChangeTrackingStateTests
{
    private static ChangeTracking Tracking(string model, ConnectivityProcessingState state) =>
        new() { ModelName = model, ProcessingDescription = "", ProcessingState = state, LastChangeTrackingVersion = 4, TargetChangeTrackingVersion = 9 };

    private static IChangeTrackingManager Manager(List<ChangeTracking> trackings, List<string> calls) =>
        Fake<IChangeTrackingManager>.Of((name, args) =>
        {
            calls.Add(args.Length > 1 ? $"{name} {args[1]}" : name);
            return name switch
            {
                nameof(IChangeTrackingManager.GetChangeTrackingsAsync) => Task.FromResult(trackings),
                nameof(IChangeTrackingManager.GetChangeTrackingAsync) => Task.FromResult<ChangeTracking?>(trackings[0]),
                _ => Task.CompletedTask
            };
        });

    private static Task<string?> PickAsync(params ChangeTracking[] trackings)
    {
        var configuration = new ConfigurationData
        {
            SynchronizedModels = new[] { ("Price", ConnectivityModelPriority.Low), ("Stock", ConnectivityModelPriority.Middle), ("Article", ConnectivityModelPriority.High) }
                .Select(x => new SynchronizedModel { ClassName = x.Item1, ModelPriority = x.Item2, ProcessingPriority = new() }).ToList()
        };
        var module = new ChangeTrackingModule(null!, null!, null!, new Lazy<IConfigurationData>(() => configuration), Manager(trackings.ToList(), []), null!, null!);
        return module.GetPendingModelNameAsync(CancellationToken.None);
    }

    [Fact]
    public async Task PendingModelsArePickedByModelPriorityAndNoneWhileOneIsInProgress()
    {
        Assert.Equal("Article", await PickAsync(Tracking("Price", ConnectivityProcessingState.Pending), Tracking("Stock", ConnectivityProcessingState.Pending), Tracking("Article", ConnectivityProcessingState.Pending)));
        Assert.Equal("Stock", await PickAsync(Tracking("Price", ConnectivityProcessingState.Pending), Tracking("Stock", ConnectivityProcessingState.Pending), Tracking("Article", ConnectivityProcessingState.Finished)));
        Assert.Equal("Price", await PickAsync(Tracking("Price", ConnectivityProcessingState.Pending), Tracking("Article", ConnectivityProcessingState.Finished)));
        Assert.Null(await PickAsync(Tracking("Price", ConnectivityProcessingState.Pending), Tracking("Article", ConnectivityProcessingState.InProgress)));
        Assert.Null(await PickAsync(Tracking("Price", ConnectivityProcessingState.Finished)));
    }

    [Fact]
    public async Task FinishingAModelMovesItsLastVersionToTheTarget()
    {
        var calls = new List<string>();
        var domain = new ChangeTrackingDomain(null!, null!, NullLogger<ChangeTrackingDomain>.Instance, null!, null!, null!, null!,
            Manager([Tracking("Article", ConnectivityProcessingState.InProgress)], calls), null!);

        await domain.SetChangeTrackingStateAsync("Article", ConnectivityProcessingState.InProgress, "running");
        await domain.SetChangeTrackingStateAsync("Article", ConnectivityProcessingState.Finished, "done");

        Assert.Equal(["GetChangeTrackingAsync", "UpdateChangeTrackingProcessingStateAsync InProgress",
            "GetChangeTrackingAsync", "UpdateLastChangeTrackingVersionAsync 9", "UpdateChangeTrackingProcessingStateAsync Finished"], calls);
    }
}
