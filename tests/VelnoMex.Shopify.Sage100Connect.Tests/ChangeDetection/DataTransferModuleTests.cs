/*
 * Tests DataTransferModule in two roles: routing transfer objects to the processor that takes
 * their model, and summing up the upload status of bulk files. Processor builds NSubstitute
 * processors that accept exactly one model name and always succeed. BatchStatusAsync wires a
 * substituted file upload client for shop 1 into an AsyncOperationHandler and asks the module for
 * the status of the given file ids. The tests then check which processor ran, what an unknown
 * model returns, and which files count as failed.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using VelnoMex.Shopify.Sage100Connect.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.DataTransfer.BulkOperations;
using VelnoMex.Shopify.Sage100Connect.DataTransfer.Sdk.Contracts.TransferProcessors;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.File;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;
using Microsoft.Extensions.Logging.Abstractions;
using NSubstitute;

namespace VelnoMex.Shopify.Sage100Connect.Tests.ChangeDetection;

public class DataTransferModuleTests
{
    /// <summary>
    /// CanHandleAsync answers true only when its first argument equals model, so a list of these
    /// substitutes routes purely by model name; ProcessAsync returns an empty success for any
    /// arguments.
    /// </summary>
    private static ITransferProcessor Processor(string model)
    {
        var processor = Substitute.For<ITransferProcessor>();
        processor.CanHandleAsync(default!, default, default, default!).ReturnsForAnyArgs(call => call.ArgAt<string>(0) == model);
        processor.ProcessAsync(default, default!, default, default, default, default!).ReturnsForAnyArgs(TransferResult.Success([]));
        return processor;
    }

    /// <summary>
    /// The factory hands out the upload client only for shop 1, the same shop id passed to
    /// GetBatchProcessStatusAsync, and the client returns the given files as status nodes whatever
    /// ids are asked for.
    /// </summary>
    private static Task<IBatchOperationResponse> BatchStatusAsync(params FileCreationStatus[] files)
    {
        var clients = Substitute.For<IGraphQLClientFactory>();
        var upload = Substitute.For<IFileUploadClient>();
        clients.GetFileUploadClient(1).Returns(upload);
        upload.GetFilesStatusesAsync(default!, default).ReturnsForAnyArgs(new FileCreationStatuses { Nodes = [.. files] });
        // The module gets no processors, since only the status query runs; the
        // AsyncOperationHandler's first two constructor arguments are null and only its client
        // factory is set up.
        var module = new DataTransferModule(NullLogger<DataTransferModule>.Instance, new AsyncOperationHandler(null!, null!, clients), []);
        return module.GetBatchProcessStatusAsync(files.Select(x => x.FileId).ToArray(), 1, CancellationToken.None);
    }

    [Fact]
    public async Task ObjectsGoToTheFirstProcessorThatTakesThemOrFailAsConfigurationError()
    {
        // Two processors claim "Article"; checking that the third is never called shows that
        // routing stops at the first match in array order.
        ITransferProcessor[] processors = [Processor("Price"), Processor("Article"), Processor("Article")];
        var module = new DataTransferModule(NullLogger<DataTransferModule>.Instance, null!, processors);
        var objects = new SortedList<int, IShopifyTransferObject>();

        var handled = await module.TransferConnectivityObjectsAsync(1, "Article", CrudOperationType.Update, ConnectivityProcessingState.New, objects);
        // No processor accepts "Stock", so this call shows what an unmatched model yields.
        var unknown = await module.TransferConnectivityObjectsAsync(1, "Stock", CrudOperationType.Update, ConnectivityProcessingState.New, objects);

        Assert.True(handled.IsOk);
        // The chosen processor is called once, with the operation type in both the third and the
        // fifth position and the same objects list instance.
        await processors[1].Received(1).ProcessAsync(1, "Article", CrudOperationType.Update, ConnectivityProcessingState.New, CrudOperationType.Update, objects);
        await processors[2].DidNotReceiveWithAnyArgs().ProcessAsync(default, default!, default, default, default, default!);
        // An unmatched model is not an exception but an ErrorTransferResult whose error type is
        // Configuration.
        Assert.Equal(ProcessingErrorType.Configuration, Assert.IsType<TransferResult.ErrorTransferResult>(unknown).ErrorType);
    }

    [Fact]
    public async Task AFailedFileWithoutErrorEntriesIsReportedAsFailed()
    {
        // A FAILED status is enough to list f2 as failed even with no FileErrors entries; the
        // READY file f1 is not listed.
        var status = await BatchStatusAsync(new FileCreationStatus { FileId = "f1", FileStatus = "READY" }, new FileCreationStatus { FileId = "f2", FileStatus = "FAILED" });

        Assert.Equal("f2", Assert.Single(status.FailedFiles).FileId);
    }

    [Fact]
    public async Task ABatchWithAFailedFileIsNotSuccessful()
    {
        // A batch whose only file is FAILED, here with one error message, reports Success as
        // false.
        var status = await BatchStatusAsync(new FileCreationStatus { FileId = "f1", FileStatus = "FAILED", FileErrors = [new FileError { Message = "too large" }] });

        Assert.False(status.Success);
    }
}
