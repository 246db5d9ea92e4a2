using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using VelnoMex.Shopify.Sage100Connect.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.DataTransfer.Sdk.Contracts.TransferProcessors;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;
using Microsoft.Extensions.Logging.Abstractions;

namespace VelnoMex.Shopify.Sage100Connect.Tests.ChangeDetection;

public class DataTransferModuleTests
{
    private static ITransferProcessor Processor(string model, List<string> processed) =>
        Fake<ITransferProcessor>.Of((name, args) =>
        {
            if (name == nameof(ITransferProcessor.CanHandleAsync))
                return Task.FromResult(Equals(args[0], model));
            processed.Add(model + " " + args[0]);
            return Task.FromResult<ITransferResult>(TransferResult.Success([]));
        });

    [Fact]
    public async Task ObjectsGoToTheFirstProcessorThatTakesThemOrFailAsConfigurationError()
    {
        var processed = new List<string>();
        var module = new DataTransferModule(NullLogger<DataTransferModule>.Instance, null!,
            [Processor("Price", processed), Processor("Article", processed), Processor("Article", processed)]);

        var handled = await module.TransferConnectivityObjectsAsync(1, "Article", CrudOperationType.Update, ConnectivityProcessingState.New, new SortedList<int, IShopifyTransferObject>());
        var unknown = await module.TransferConnectivityObjectsAsync(1, "Stock", CrudOperationType.Update, ConnectivityProcessingState.New, new SortedList<int, IShopifyTransferObject>());

        Assert.True(handled.IsOk);
        Assert.Equal(["Article 1"], processed);
        Assert.Equal(ProcessingErrorType.Configuration, Assert.IsType<TransferResult.ErrorTransferResult>(unknown).ErrorType);
    }
}
