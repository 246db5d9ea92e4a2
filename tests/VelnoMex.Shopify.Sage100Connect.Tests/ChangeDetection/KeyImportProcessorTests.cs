/*
 * Tests that KeyImportProcessor applies staged Shopify variant lines only after a completed bulk
 * query. RunAsync substitutes the bulk runner, the stage and the key import context: the runner
 * feeds two lines to the processor's callback only for a completed outcome, the stage counts the
 * lines it receives, and ApplyAsync echoes that count in its report. The key import context is a
 * field, so within one test the calls from all three runs add up on the same substitute.
 */
using VelnoMex.Shopify.Sage100Connect.KeyImport.Sdk.Contracts.Data;
using VelnoMex.Shopify.Sage100Connect.KeyImport.Sdk.Models;
using VelnoMex.Shopify.Sage100Connect.KeyImport.Sdk.Processors;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Bulk;
using Microsoft.Extensions.Logging.Abstractions;
using NSubstitute;

namespace VelnoMex.Shopify.Sage100Connect.Tests.ChangeDetection;

public class KeyImportProcessorTests
{
    private readonly IKeyImportContext _keyImportContext = Substitute.For<IKeyImportContext>();

    private Task<KeyImportReport?> RunAsync(BulkQueryOutcome outcome)
    {
        var runner = Substitute.For<IBulkQueryRunner>();
        // Argument index 2 is the callback that streams the lines into staging; it is invoked only
        // for a completed outcome, so other outcomes stage nothing.
        runner.RunAsync<ShopVariantLine>(default, default!, default!, default).ReturnsForAnyArgs(async call =>
        {
            var lines = new[] { "1", "2" }.Select(id => new ShopVariantLine { Id = id }).ToAsyncEnumerable();
            if (outcome.IsCompleted)
                await call.ArgAt<Func<IAsyncEnumerable<ShopVariantLine>, CancellationToken, Task>>(2)(lines, CancellationToken.None);
            return outcome;
        });
        var stage = Substitute.For<IKeyImportStageContext>();
        // ReplaceAsync returns the number of lines it got, which the processor passes on as
        // ApplyAsync's second argument and which ends up as StagedCount.
        stage.ReplaceAsync(default, default!, default).ReturnsForAnyArgs(call => call.ArgAt<IAsyncEnumerable<ShopVariantLine>>(1).CountAsync().AsTask());
        _keyImportContext.ApplyAsync(default, default, default, default).ReturnsForAnyArgs(call => new KeyImportReport { StagedCount = call.ArgAt<int>(1) });

        // The dependencies are passed as Lazy factories; the 4 given to RunAsync is the value
        // ApplyAsync receives as its first argument.
        return new KeyImportProcessor(new(() => runner), new(() => stage), new(() => _keyImportContext), NullLogger<KeyImportProcessor>.Instance)
            .RunAsync(4, CancellationToken.None);
    }

    [Fact]
    public async Task StagedBulkLinesAreAppliedOnlyWhenTheBulkQueryCompleted()
    {
        var fresh = await RunAsync(new BulkQueryOutcome { Kind = BulkQueryOutcomeKind.Completed });
        await RunAsync(new BulkQueryOutcome { Kind = BulkQueryOutcomeKind.Completed, WasAdopted = true });
        var skipped = await RunAsync(new BulkQueryOutcome { Kind = BulkQueryOutcomeKind.SkippedForeignOperation });

        Assert.Equal(2, fresh!.StagedCount);
        Assert.Null(skipped);
        // A fresh completed query passes a non-null timestamp to ApplyAsync, while an adopted one
        // passes null, in the order of the runs.
        Received.InOrder(() =>
        {
            _keyImportContext.ApplyAsync(4, 2, Arg.Is<DateTime?>(x => x != null), Arg.Any<CancellationToken>());
            _keyImportContext.ApplyAsync(4, 2, null, Arg.Any<CancellationToken>());
        });
        // Only two calls over three runs: the skipped foreign operation never reaches ApplyAsync,
        // and RunAsync returns null for it.
        Assert.Equal(2, _keyImportContext.ReceivedCalls().Count());
    }
}
