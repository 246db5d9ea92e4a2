using VelnoMex.Shopify.Sage100Connect.KeyImport.Sdk.Contracts.Data;
using VelnoMex.Shopify.Sage100Connect.KeyImport.Sdk.Models;
using VelnoMex.Shopify.Sage100Connect.KeyImport.Sdk.Processors;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Bulk;
using Microsoft.Extensions.Logging.Abstractions;

namespace VelnoMex.Shopify.Sage100Connect.Tests.ChangeDetection;

public class KeyImportProcessorTests
{
    private static async Task<BulkQueryOutcome> RunBulkAsync(object?[] args, BulkQueryOutcome outcome)
    {
        if (outcome.IsCompleted)
            await ((Func<IAsyncEnumerable<ShopVariantLine>, CancellationToken, Task>)args[2]!)(new[] { "1", "2" }.Select(id => new ShopVariantLine { Id = id }).ToAsyncEnumerable(), CancellationToken.None);
        return outcome;
    }

    private static async Task<int> StageAsync(object?[] args) => await ((IAsyncEnumerable<ShopVariantLine>)args[1]!).CountAsync();

    private static Task<KeyImportReport?> RunAsync(BulkQueryOutcome outcome, List<string> applied)
    {
        var processor = new KeyImportProcessor(
            new(() => Fake<IBulkQueryRunner>.Of((_, args) => RunBulkAsync(args, outcome))),
            new(() => Fake<IKeyImportStageContext>.Of((_, args) => StageAsync(args))),
            new(() => Fake<IKeyImportContext>.Of((_, args) =>
            {
                applied.Add($"{args[0]}:{args[1]}:{args[2] != null}");
                return Task.FromResult(new KeyImportReport { StagedCount = (int)args[1]! });
            })),
            NullLogger<KeyImportProcessor>.Instance);
        return processor.RunAsync(4, CancellationToken.None);
    }

    [Fact]
    public async Task StagedBulkLinesAreAppliedOnlyWhenTheBulkQueryCompleted()
    {
        var applied = new List<string>();

        var fresh = await RunAsync(new BulkQueryOutcome { Kind = BulkQueryOutcomeKind.Completed }, applied);
        await RunAsync(new BulkQueryOutcome { Kind = BulkQueryOutcomeKind.Completed, WasAdopted = true }, applied);
        var skipped = await RunAsync(new BulkQueryOutcome { Kind = BulkQueryOutcomeKind.SkippedForeignOperation }, applied);

        Assert.Equal(2, fresh!.StagedCount);
        Assert.Null(skipped);
        Assert.Equal(["4:2:True", "4:2:False"], applied);
    }
}
