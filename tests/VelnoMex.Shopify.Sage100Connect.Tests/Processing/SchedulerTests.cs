/*
 * Runs each background scheduler once through RunOnceAsync against substitutes. It checks what the
 * scheduler sends to its contexts and how it changes the states of the change requests it loads.
 * xUnit builds a new class instance per test, so every test gets fresh shared substitutes for
 * change detection, data transfer and the response handler, plus one fresh SchedulerOptions.
 * Helpers at the end build bulk statuses, image preparations and batch file statuses.
 */
using Microsoft.Extensions.Logging.Abstractions;
using NSubstitute;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Result;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Exceptions;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model.Jobs;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Media;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Server;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bundles;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.General;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Order;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.Contracts.Media;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.Contracts.Processing;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Jobs;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Transfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Modules;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Scheduler;
using VelnoMex.Shopify.Sage100Connect.Processing.Service.Contracts.Transfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Service.Jobs;
using VelnoMex.Shopify.Sage100Connect.Processing.Service.Scheduling;
using static VelnoMex.Shopify.Sage100Connect.Tests.Processing.Fakes;

namespace VelnoMex.Shopify.Sage100Connect.Tests.Processing;

public class SchedulerTests
{
    private readonly IChangeDetectionModule _changeDetection = Substitute.For<IChangeDetectionModule>();
    private readonly IDataTransferModule _dataTransfer = Substitute.For<IDataTransferModule>();
    private readonly IChangeRequestResponseHandler _responseHandler = Substitute.For<IChangeRequestResponseHandler>();
    /// <summary>
    /// Tests set batch sizes on this by scheduler name before building a scheduler; nothing else
    /// configures it here.
    /// </summary>
    private readonly SchedulerOptions _options = new();

    [Fact]
    public async Task PriceAndDiscountUpdatesRunInTheConfiguredBatchSizeAndThrottle()
    {
        var safeMode = Substitute.For<ISqlServerSafeMode>();
        var prices = Substitute.For<IPriceCalculationContext>();
        var discounts = Substitute.For<IDiscountCalculationContext>();
        // Only the price scheduler gets a configured size; the discount scheduler runs without one
        // and is expected to use 200.
        _options.BatchSizes["PriceUpdateScheduler"] = 50;

        await new PriceUpdateScheduler(NullLogger<PriceUpdateScheduler>.Instance, safeMode, prices, _options).RunOnceAsync();
        await new DiscountUpdateScheduler(NullLogger<DiscountUpdateScheduler>.Instance, safeMode, discounts, _options).RunOnceAsync();

        await prices.Received(1).ProcessPriceUpdatesAsync(50);
        await discounts.Received(1).ProcessDiscountUpdatesAsync(200);
        // Each of the two schedulers throttles once through WaitIfCpuUsageOverAsync with the
        // arguments 70 and 100.
        await safeMode.Received(2).WaitIfCpuUsageOverAsync(70, 100);
    }

    [Fact]
    public async Task AsyncChangesHandsACompletedBulkToItsProcessorAndKeepsARunningOneWaiting()
    {
        var completed = Request("Product", bulkId: "bulk-1");
        var running = Request("Product", bulkId: "bulk-2");
        // Both requests wait in BulkWaiting and belong to shop 1, so each bulk id is polled with
        // shop 1.
        _changeDetection.GetPendingAsyncOperationsAsync(ConnectivityProcessingState.BulkWaiting, Arg.Any<CancellationToken>()).Returns([completed, running]);
        var completedStatus = Status("COMPLETED");
        var runningStatus = Status("RUNNING");
        _dataTransfer.GetAsyncPendingOperationStatusAsync("bulk-1", 1).Returns(completedStatus);
        _dataTransfer.GetAsyncPendingOperationStatusAsync("bulk-2", 1).Returns(runningStatus);
        // The first processor answers CanProcessAsync with the substitute default false, so the
        // bulk must reach the second one, which claims Product creates.
        var other = Substitute.For<IBulkProcessor>();
        var processor = Substitute.For<IBulkProcessor>();
        processor.CanProcessAsync("Product", CrudOperationType.Create).Returns(true);
        // The claiming processor reports failure, which is expected to turn the completed request
        // into OPERATION_IS_PROCESSED_WITH_ERRORS.
        processor.ProcessAsync(1, "Product", CrudOperationType.Create, completedStatus, Arg.Any<IConnectivityChangeRequest[]>()).Returns(false);

        await new AsyncChangesScheduler(NullLogger<AsyncChangesScheduler>.Instance, _dataTransfer, [other, processor], _changeDetection, _options).RunOnceAsync();

        await other.DidNotReceiveWithAnyArgs().ProcessAsync(default, default!, default, default!, default!);
        Assert.Equal(ConnectivityProcessingState.OPERATION_IS_PROCESSED_WITH_ERRORS, completed.ProcessingState);
        // A RUNNING bulk is left in BulkWaiting for a later run.
        Assert.Equal(ConnectivityProcessingState.BulkWaiting, running.ProcessingState);
    }

    [Fact]
    public async Task AsyncChangesPutsABulkWithoutStatusBackToWaiting()
    {
        var unknown = Request("Product", bulkId: "bulk-1");
        _changeDetection.GetPendingAsyncOperationsAsync(ConnectivityProcessingState.BulkWaiting, Arg.Any<CancellationToken>()).Returns([unknown]);
        // With a null status and no processors registered, the request is expected to end in
        // BulkWaiting.
        _dataTransfer.GetAsyncPendingOperationStatusAsync("bulk-1", 1).Returns((IBulkOperationStatus)null!);

        await new AsyncChangesScheduler(NullLogger<AsyncChangesScheduler>.Instance, _dataTransfer, [], _changeDetection, _options).RunOnceAsync();

        Assert.Equal(ConnectivityProcessingState.BulkWaiting, unknown.ProcessingState);
    }

    [Fact]
    public async Task ImageFileBatchCompletesProcessedFilesRetriesFailedOnesAndKeepsTheRestWaiting()
    {
        var done = Request("ImageFile", shopifyId: "file-1");
        var failed = Request("ImageFile", shopifyId: "file-2");
        var waiting = Request("ImageFile", shopifyId: "file-3");
        // file-1 succeeded, file-2 failed with an error text, and file-3 appears in neither list.
        _changeDetection.GetPendingAsyncOperationsAsync(ConnectivityProcessingState.CustomBatchWating, Arg.Any<CancellationToken>()).Returns([done, failed, waiting]);
        IBatchFileStatus[] succeededFiles = [File("file-1")], failedFiles = [File("file-2", "too large")];
        var status = Substitute.For<IBatchOperationResponse>();
        status.SucceededFiles.Returns(succeededFiles);
        status.FailedFiles.Returns(failedFiles);
        // One status call covers all three file ids of the batch.
        _dataTransfer.GetBatchProcessStatusAsync(Arg.Is<string[]>(x => x.Length == 3), 1, Arg.Any<CancellationToken>()).Returns(status);

        await new ImageFileChangesScheduler(NullLogger<ImageFileChangesScheduler>.Instance, _changeDetection, _dataTransfer, _responseHandler, _options).RunOnceAsync();

        // The succeeded file is completed through the response handler as a Create, with a success
        // result that maps the request to its file id.
        await _responseHandler.Received(1).ProcessTransferResultAsync(CrudOperationType.Create, "ImageFile",
            Arg.Is<IConnectivityChangeRequest[]>(x => x.Single() == done),
            Arg.Is<ITransferResult>(x => ((TransferResult.SuccessTransferResult)x).ModelKeyMappings.Single().ShopifyPrimaryKey.ShopifyId == "file-1"));
        // The failed file is rescheduled as a ShopifyError, with the file's error text in the
        // message.
        await _responseHandler.Received(1).RescheduleFailedAsync(Arg.Is<IConnectivityChangeRequest[]>(x => x.Single() == failed), ProcessingErrorType.ShopifyError, Arg.Is<string>(x => x.Contains("too large")));
        // A file absent from both lists keeps its CustomBatchWating state.
        Assert.Equal(ConnectivityProcessingState.CustomBatchWating, waiting.ProcessingState);
    }

    [Fact]
    public async Task BundleOperationCompletesWithTheProductVariantAndInventoryItemOrFailsOnUserErrors()
    {
        var complete = Request("Bundle", bulkId: "op-1");
        var rejected = Request("Bundle", bulkId: "op-2", article: "B2");
        // op-1 completes with a product, one variant and its inventory item; op-2 also completes
        // but carries a user error.
        _changeDetection.GetPendingAsyncOperationsAsync(ConnectivityProcessingState.ProductOperationWaiting, Arg.Any<CancellationToken>()).Returns([complete, rejected]);
        _dataTransfer.GetProductOperationAsync("op-1", 1).Returns(new ProductBundleOperationDto
        {
            Status = "COMPLETE",
            Product = new ProductReferenceDto { Id = "p1", Variants = new NodeList<ProductReferenceVariantDto> { Nodes = [new() { Id = "v1", InventoryItem = new BaseDto { Id = "i1" } }] } }
        });
        _dataTransfer.GetProductOperationAsync("op-2", 1).Returns(new ProductBundleOperationDto { Status = "COMPLETE", UserErrors = [new UserError { Message = "bad" }] });
        var scheduler = new BundleOperationChangesScheduler(NullLogger<BundleOperationChangesScheduler>.Instance, _changeDetection, _dataTransfer, _responseHandler,
            Substitute.For<IViewContext>(), Substitute.For<IViewDataContext>(), new Lazy<INoUpdateFieldConfiguration>(Substitute.For<INoUpdateFieldConfiguration>()), _options);

        await scheduler.RunOnceAsync();

        // The success mappings come in the order bundle product, variant, inventory item, each
        // under its own model name with its Shopify id.
        await _responseHandler.Received(1).ProcessTransferResultAsync(CrudOperationType.Create, "Bundle", Arg.Any<IConnectivityChangeRequest[]>(),
            Arg.Is<ITransferResult>(x => string.Join(",", ((TransferResult.SuccessTransferResult)x).ModelKeyMappings.Select(m => m.ModelName + "=" + m.ShopifyPrimaryKey.ShopifyId)) == "Bundle=p1,ProductVariant=v1,InventoryItem=i1"));
        // User errors outweigh the COMPLETE status and give ShopifyMutationError.
        Assert.Equal(ConnectivityProcessingState.ShopifyMutationError, rejected.ProcessingState);
    }

    [Fact]
    public async Task PendingChangesSavesDetectedModelsAndReschedulesAFailedTransfer()
    {
        var transferHandler = Substitute.For<IChangeRequestTransferHandler>();
        var request = Request("Product");
        // The model name sequence ends with null, which stops the scheduler's loop after Product.
        _changeDetection.GetPendingModelNameAsync(Arg.Any<CancellationToken>()).Returns("Product", (string)null!);
        _changeDetection.SavePendingOperationsAsync("Product").Returns(true);
        // 250 is the request batch size the scheduler uses when the options configure none.
        _changeDetection.GetPendingChangeRequestsAsync(250).Returns([request]);
        transferHandler.SynchronizeChangeRequests_BatchAsync(Arg.Any<IEnumerable<IConnectivityChangeRequest>>(), Arg.Any<CancellationToken>()).Returns(false);

        await new PendingChangesChangeTrackingScheduler(_changeDetection, NullLogger<PendingChangesChangeTrackingScheduler>.Instance, transferHandler, _responseHandler, _options).RunOnceAsync();

        // Saving the detected operations succeeded, so the model is marked Finished.
        await _changeDetection.Received(1).SetConnectivityProcessingStateAsync("Product", ConnectivityProcessingState.Finished);
        // A false result from the transfer handler reschedules the fetched batch as a
        // TransferError.
        await _responseHandler.Received(1).RescheduleFailedAsync(Arg.Is<IConnectivityChangeRequest[]>(x => x.Single() == request), ProcessingErrorType.TransferError, Arg.Any<string>());
        // Requests fetched by this scheduler are tagged with its source.
        Assert.Equal(ChangeRequestSource.TrackingChangesScheduler, request.Source);
    }

    [Fact]
    public async Task WaitingForParentReleasesReadyWaitersDropsEmptyOnesAndDeadLettersAfterTheLastSweep()
    {
        var objectCreation = Substitute.For<IObjectCreationModule>();
        var ready = Request("ProductVariant");
        var empty = Request("ProductVariant");
        var exhausted = Request("ProductVariant");
        // At 59 retries, one more NotReady result is the last sweep, so this waiter is
        // dead-lettered instead of kept.
        exhausted.Retries = 59;
        _changeDetection.GetPendingAsyncOperationsAsync(ConnectivityProcessingState.WaitingForParent, Arg.Any<CancellationToken>()).Returns([ready, empty, exhausted]);
        // Ready, Empty and NotReady give the three outcomes: release, drop, or wait again.
        objectCreation.GetConnectivityObjectsAsync(ready).Returns(ModelProvisionResult.Ready([]));
        objectCreation.GetConnectivityObjectsAsync(empty).Returns(ModelProvisionResult.Empty());
        objectCreation.GetConnectivityObjectsAsync(exhausted).Returns(ModelProvisionResult.NotReady("Product"));

        await new WaitingForParentScheduler(_changeDetection, objectCreation, NullLogger<WaitingForParentScheduler>.Instance, _options).RunOnceAsync();

        // Only the ready waiter is updated, and its state goes back to New.
        await _changeDetection.Received(1).UpdateChangeRequestsAsync(Arg.Is<ICollection<IConnectivityChangeRequest>>(x => x.Single() == ready));
        // The empty waiter and the exhausted waiter are deleted together in one call, in input
        // order.
        await _changeDetection.Received(1).DeleteChangeRequestsAsync(Arg.Is<ICollection<IConnectivityChangeRequest>>(x => x.SequenceEqual(new[] { empty, exhausted })));
        // The exhausted waiter leaves a TransferError for shop 1 under its own key.
        await objectCreation.Received(1).SaveErrorAsync(1, "ProductVariant", exhausted.PrimaryKey, ProcessingErrorType.TransferError, CrudOperationType.Create, Arg.Any<string>());
        Assert.Equal(ConnectivityProcessingState.New, ready.ProcessingState);
    }

    [Fact]
    public async Task ManualJobsAreCleanedUpAndTheClaimedJobRunsThroughTheHandlerOfItsKind()
    {
        var queue = Substitute.For<IManualJobQueueContext>();
        var handler = Substitute.For<IManualJobHandler>();
        var job = new ManualJobRow { JobUId = Guid.NewGuid(), JobKind = "CatalogRefresh" };
        // The handler lists its kind in lower case while the job uses mixed case, so kinds must
        // match ignoring case.
        handler.JobKinds.Returns(["catalogrefresh"]);
        // ExecuteAsync throws instead of returning a result, so the runner has to turn the
        // exception into a failed result.
        handler.ExecuteAsync(job, Arg.Any<CancellationToken>()).Returns<ManualJobExecutionResult>(_ => throw new InvalidOperationException("down"));
        queue.ClaimNextAsync(Arg.Any<CancellationToken>()).Returns(job);

        var runner = new ManualJobRunner(queue, [handler], NullLogger<ManualJobRunner>.Instance);
        await new ManualJobScheduler(runner, NullLogger<ManualJobScheduler>.Instance, _options).RunOnceAsync();

        // Outdated jobs are deleted using the scheduler's retention constant.
        await queue.Received(1).DeleteOutdatedAsync(ManualJobScheduler.JobRetentionInDays, Arg.Any<CancellationToken>());
        // The claimed job is completed, not left claimed, with IsSuccess false and the exception
        // text in the message.
        await queue.Received(1).CompleteAsync(job.JobUId, Arg.Is<ManualJobExecutionResult>(x => !x.IsSuccess && x.Message.Contains("down")), Arg.Any<CancellationToken>());
    }

    [Fact]
    public async Task UnitPriceMeasurementMappingAddsOnlyTheUnconfiguredErpUnitsWithTheirShopifyUnit()
    {
        var context = Substitute.For<IUnitPriceMeasurementMappingContext>();
        // The ERP units include padding and differ in case from the configured L.
        context.GetErpSourceValuesAsync().Returns(["kg", " Stk ", "l"]);
        context.GetConfiguredSourceValuesAsync().Returns(["L"]);

        await new UnitPriceMeasurementMappingScheduler(new Lazy<IUnitPriceMeasurementMappingContext>(context), NullLogger<UnitPriceMeasurementMappingScheduler>.Instance, _options).RunOnceAsync();

        // l is left out because L is configured. kg maps to KG and the trimmed Stk maps to an
        // empty Shopify unit, which gives two entries.
        await context.Received(1).AddMissingMappingsAsync(Arg.Is<IReadOnlyDictionary<string, string>>(x => x.Count == 2 && x["kg"] == "KG" && x["Stk"] == ""));
    }

    [Fact]
    public async Task ImagesArePreparedByTheShopsPreparationOnlyWhileItsStorageIsAvailable()
    {
        var shops = Substitute.For<IShopContext>();
        var shop = Substitute.For<IShop>();
        shop.ShopId = 1;
        shops.GetShopsAsync().Returns([shop]);
        var sensor = Substitute.For<IImageFileStateSensor>();
        // Standard and special both claim shop 1 and foreign does not. The lower priority value 10
        // wins over 100, and foreign is excluded by its claim check despite its value of 1.
        var standard = Preparation(priority: 100, claims: true);
        var special = Preparation(priority: 10, claims: true);
        var foreign = Preparation(priority: 1, claims: false);
        var scheduler = new ImageChangesScheduler(shops, sensor, [standard, special, foreign], NullLogger<ImageChangesScheduler>.Instance, _options);

        await scheduler.RunOnceAsync();
        // The second run finds the chosen preparation's storage unavailable and has to throw.
        special.IsStorageAvailableAsync(1).Returns(false);
        await Assert.ThrowsAsync<ImageStoreUnavailableException>(() => scheduler.RunOnceAsync());

        // These counts of one cover both runs, so the failing run neither prepared files nor ran
        // the sensor.
        await special.Received(1).PrepareFilesAsync(1);
        await standard.DidNotReceiveWithAnyArgs().PrepareFilesAsync(default);
        await sensor.Received(1).RunAsync(1);
    }

    /// <summary>
    /// Every status gets a non-null Url, whatever its state.
    /// </summary>
    private static IBulkOperationStatus Status(string status)
    {
        var bulkStatus = Substitute.For<IBulkOperationStatus>();
        bulkStatus.Status.Returns(status);
        bulkStatus.Url.Returns("https://result");
        return bulkStatus;
    }

    private static IArticleImagePreparation Preparation(short priority, bool claims)
    {
        var preparation = Substitute.For<IArticleImagePreparation>();
        preparation.Priority.Returns(priority);
        // Only shop 1 is answered by this helper; storage starts available, and a test can
        // override that per preparation.
        preparation.CanPrepare(1).Returns(claims);
        preparation.IsStorageAvailableAsync(1).Returns(true);
        return preparation;
    }

    private static IBatchFileStatus File(string fileId, params string[] errors)
    {
        var file = Substitute.For<IBatchFileStatus>();
        file.FileId.Returns(fileId);
        // An empty params array means the file has no error messages.
        file.ErrorMessages.Returns(errors);
        return file;
    }
}
