/*
 * Builds a real ChangeRequestTransferHandler and ChangeRequestResponseHandler over shared
 * substitutes. Transfer outcomes and their follow-up writes to change detection, object creation
 * and processing errors can then be asserted together. The constructor sets up a pass-through gate
 * and an accepting validator, and stubs object validation and child creation to succeed, so each
 * test stubs only what differs. RetryPolicy is checked both through the handlers and directly.
 */
using Microsoft.Extensions.Logging.Abstractions;
using NSubstitute;
using NSubstitute.ExceptionExtensions;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Result;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Server;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Processing;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Provider;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Modules;
using VelnoMex.Shopify.Sage100Connect.Processing.Service.Contracts.Validation;
using VelnoMex.Shopify.Sage100Connect.Processing.Service.Transfer;
using static VelnoMex.Shopify.Sage100Connect.Tests.Processing.Fakes;

namespace VelnoMex.Shopify.Sage100Connect.Tests.Processing;

/// <summary>
/// The transfer handler together with the response handler, joined as the pending changes scheduler uses them.
/// </summary>
public class TransferTests
{
    private readonly IChangeDetectionModule _changeDetection = Substitute.For<IChangeDetectionModule>();
    private readonly IDataTransferModule _dataTransfer = Substitute.For<IDataTransferModule>();
    private readonly IObjectCreationModule _objectCreation = Substitute.For<IObjectCreationModule>();
    private readonly IProcessingErrorContext _processingErrors = Substitute.For<IProcessingErrorContext>();
    private readonly IAdditionalModelKeyMappingProvider _additionalMappings = Substitute.For<IAdditionalModelKeyMappingProvider>();
    /// <summary>
    /// The response handler is passed into the transfer handler, so the results of a batch flow
    /// through it.
    /// </summary>
    private readonly ChangeRequestResponseHandler _responseHandler;
    private readonly ChangeRequestTransferHandler _transferHandler;

    public TransferTests()
    {
        var gate = Substitute.For<IGroupMemberGate>();
        // The gate returns the list it is given, so no request is filtered.
        gate.FilterAsync(Arg.Any<List<IConnectivityChangeRequest>>()).Returns(x => x.Arg<List<IConnectivityChangeRequest>>());
        var validator = Substitute.For<IChangeRequestValidator>();
        // Every request validates here, which leaves object validation as the only way to reject
        // one.
        validator.ValidateAsync(Arg.Any<IConnectivityChangeRequest>()).Returns(true);
        _objectCreation.ValidateAsync(default!, default!, default!).ReturnsForAnyArgs(TransferObjectValidationResult.Success());
        // Child creation succeeds unless a test overrides it.
        _changeDetection.CreateChildrenAsync(default!, default, default!).ReturnsForAnyArgs(true);
        _responseHandler = new ChangeRequestResponseHandler(NullLogger<ChangeRequestResponseHandler>.Instance, _objectCreation, _changeDetection, _processingErrors, _additionalMappings);
        _transferHandler = new ChangeRequestTransferHandler(Substitute.For<ISqlServerSafeMode>(), _dataTransfer, _objectCreation, _changeDetection, validator, gate, NullLogger<ChangeRequestTransferHandler>.Instance, _responseHandler);
    }

    [Fact]
    public async Task ReadyObjectsAreTransferredWaitersParkedEmptyAndInvalidOnesDropped()
    {
        var ready = Request("ProductVariant", article: "A1");
        var waiting = Request("ProductVariant", article: "A2");
        var empty = Request("ProductVariant", article: "A3");
        var invalid = Request("ProductVariant", article: "A4");
        var readyObject = TransferObject(ready);
        var invalidObject = TransferObject(invalid);
        // Each request gets one provisioning outcome: ready, not ready for a parent Product,
        // empty, or ready but invalid.
        _objectCreation.GetConnectivityObjectsAsync(ready).Returns(ModelProvisionResult.Ready([readyObject]));
        _objectCreation.GetConnectivityObjectsAsync(waiting).Returns(ModelProvisionResult.NotReady("Product"));
        _objectCreation.GetConnectivityObjectsAsync(empty).Returns(ModelProvisionResult.Empty());
        _objectCreation.GetConnectivityObjectsAsync(invalid).Returns(ModelProvisionResult.Ready([invalidObject]));
        // The invalid object fails validation on Price with the message missing.
        _objectCreation.ValidateAsync("ProductVariant", invalid, invalidObject).Returns(TransferObjectValidationResult.Invalid([new ValidationMessage("Price", ["missing"])]));
        var mapping = new ModelKeyMapping { ErpPrimaryKey = ready.PrimaryKey, ShopifyPrimaryKey = new ShopifyPrimaryKey(1, "gid://v/1"), ModelName = "ProductVariant", OperationType = CrudOperationType.Update };
        // Only the valid ready object is sent, under its object's operation Update rather than the
        // request's Create.
        _dataTransfer.TransferConnectivityObjectsAsync(1, "ProductVariant", CrudOperationType.Update, ConnectivityProcessingState.Waiting, Arg.Is<SortedList<int, IShopifyTransferObject>>(x => x.Values.Single() == readyObject))
            .Returns(TransferResult.Success([mapping]));
        var updated = Substitute.For<IPrimaryKeyUpdateResult>();
        updated.Success.Returns(true);
        updated.ModelName.Returns("ProductVariant");
        var readyKey = ready.PrimaryKey;
        updated.ErpPrimaryKey.Returns(readyKey);
        // The key update reports success for the ready request's key.
        _objectCreation.UpdatePrimaryKeyMappingsAsync(Arg.Any<IEnumerable<IModelKeyMapping>>()).Returns([updated]);

        // The batch reports true although requests were parked, dropped or rejected.
        Assert.True(await _transferHandler.SynchronizeChangeRequests_BatchAsync([ready, waiting, empty, invalid], CancellationToken.None));

        // The waiter is parked by its Guid under its parent model Product.
        await _changeDetection.Received(1).ParkWaitersAsync(Arg.Is<IReadOnlyCollection<Guid>>(x => x.Single() == waiting.Guid), "Product");
        await _changeDetection.Received(1).DeleteChangeRequestsAsync(Arg.Is<ICollection<IConnectivityChangeRequest>>(x => x.Single() == empty));
        // The invalid request's error uses ModelValidation and the request's Create operation, and
        // carries the validation message.
        await _objectCreation.Received(1).SaveErrorAsync(1, "ProductVariant", invalid.PrimaryKey, ProcessingErrorType.ModelValidation, CrudOperationType.Create, Arg.Is<string>(x => x.Contains("missing")));
        // Children are created from the mapping with the transfer's Update operation.
        await _changeDetection.Received(1).CreateChildrenAsync("ProductVariant", CrudOperationType.Update, Arg.Is<IModelKeyMapping[]>(x => x.Single() == mapping));
        // Waiters on ProductVariant are released for shop 1.
        await _changeDetection.Received(1).ReleaseWaitersAsync(1, "ProductVariant");
        await _changeDetection.Received(1).DeleteChangeRequestsAsync(Arg.Is<ICollection<IConnectivityChangeRequest>>(x => x.Single() == ready));
    }

    [Fact]
    public async Task AFailedTransferIsRetriedWithBackoffUntilItsAttemptsAreUsedUp()
    {
        var first = Request("ProductVariant", article: "A1");
        var last = Request("ProductVariant", article: "A2");
        // This request is one attempt short of the limit, so this failure uses up its attempts.
        last.Retries = RetryPolicy.MaxAttempts - 1;
        IShopifyTransferObject firstObject = TransferObject(first), lastObject = TransferObject(last);
        _objectCreation.GetConnectivityObjectsAsync(first).Returns(ModelProvisionResult.Ready([firstObject]));
        _objectCreation.GetConnectivityObjectsAsync(last).Returns(ModelProvisionResult.Ready([lastObject]));
        // Every transfer throws, so both requests fail.
        _dataTransfer.TransferConnectivityObjectsAsync(default, default!, default, default, default!).ThrowsAsyncForAnyArgs(new InvalidOperationException("shop down"));

        // An exception inside a transfer still leaves the batch result true.
        Assert.True(await _transferHandler.SynchronizeChangeRequests_BatchAsync([first, last], CancellationToken.None));

        Assert.Equal(ConnectivityProcessingState.New, first.ProcessingState);
        Assert.Equal(1, first.Retries);
        // On its first failure, Retries goes from unset to 1, and NextAttemptAt lands about
        // ComputeBackoff(0), one minute, after DateTime.Now; the range allows ten seconds below
        // that.
        Assert.InRange(first.NextAttemptAt!.Value - DateTime.Now, TimeSpan.FromSeconds(50), TimeSpan.FromMinutes(1));
        // The exhausted request is saved as a SystemError with the exception text, and then
        // deleted.
        await _objectCreation.Received(1).SaveErrorAsync(1, "ProductVariant", last.PrimaryKey, ProcessingErrorType.SystemError, CrudOperationType.Create, Arg.Is<string>(x => x.Contains("shop down")));
        await _changeDetection.Received(1).DeleteChangeRequestsAsync(Arg.Is<ICollection<IConnectivityChangeRequest>>(x => x.Single() == last));
    }

    [Fact]
    public async Task AFailedGateDoesNotStopTheGatesAfterItInTheBatch()
    {
        var update = Request("Product", CrudOperationType.Update, article: "A1");
        var delete = Request("Product", CrudOperationType.Delete, article: "A2");
        var variant = Request("ProductVariant", CrudOperationType.Update, article: "A3");
        foreach (var request in new[] { update, delete, variant })
        {
            // Each request's object carries that request's operation, so three distinct model and
            // operation groups form.
            var ready = ModelProvisionResult.Ready([TransferObject(request, request.OperationType)]);
            _objectCreation.GetConnectivityObjectsAsync(request).Returns(ready);
        }
        var mapping = new ModelKeyMapping { ErpPrimaryKey = update.PrimaryKey, ShopifyPrimaryKey = new ShopifyPrimaryKey(1, "gid://p/1"), ModelName = "Product", OperationType = CrudOperationType.Update };
        _dataTransfer.TransferConnectivityObjectsAsync(default, default!, default, default, default!).ReturnsForAnyArgs(TransferResult.Success([mapping]));
        // The gates go out in no fixed order, so the first one sent fails and the rest succeed.
        _changeDetection.CreateChildrenAsync(default!, default, default!).ReturnsForAnyArgs(false, true);

        // One failed gate makes the batch result false.
        Assert.False(await _transferHandler.SynchronizeChangeRequests_BatchAsync([update, delete, variant], CancellationToken.None));

        // Every group was still transferred once, including any sent after the failure.
        foreach (var (model, operation) in new[] { ("Product", CrudOperationType.Update), ("Product", CrudOperationType.Delete), ("ProductVariant", CrudOperationType.Update) })
            await _dataTransfer.Received(1).TransferConnectivityObjectsAsync(1, model, operation, ConnectivityProcessingState.Waiting, Arg.Any<SortedList<int, IShopifyTransferObject>>());
    }

    [Fact]
    public async Task ResultsBecomeStatesOfTheirChangeRequests()
    {
        var bulk = Request("Product");
        var skipped = Request("Product", article: "A2");
        var rejected = Request("Product", article: "A3");
        // BulkOrder 7 matches the BulkOrderId of the error below, which ties that error to this
        // request.
        rejected.BulkOrder = 7;
        IShopifyTransferObject bulkObject = TransferObject(bulk), skippedObject = TransferObject(skipped);
        var objects = new SortedList<int, IShopifyTransferObject> { [0] = bulkObject };
        var error = Substitute.For<IProcessingError>();
        error.BulkOrderId.Returns(7);
        // Saving the processing errors reports failure.
        _processingErrors.InsertBulkAsync(Arg.Any<IProcessingError[]>()).Returns(false);

        // A bulk result registers the bulk id with the requests, keyed like their objects.
        await _responseHandler.ProcessTransferResultAsync(CrudOperationType.Create, "Product", [bulk], TransferResult.Bulk("bulk-1", objects));
        // The second object, at slot 1, is skipped in a partial success.
        await _responseHandler.ProcessTransferResultAsync(CrudOperationType.Create, "Product", [bulk, skipped],
            TransferResult.PartiallySucceeded(new() { [0] = objects[0] }, new() { [1] = skippedObject }, []));
        // With InsertBulkAsync failing, the error result makes the call return false.
        Assert.False(await _responseHandler.ProcessTransferResultAsync(CrudOperationType.Create, "Product", [rejected], TransferResult.Error(ProcessingErrorType.ShopifyError, [error], "rejected")));

        await _changeDetection.Received(1).SetBulkOperationAsync("bulk-1", CrudOperationType.Create, Arg.Is<SortedList<int, IConnectivityChangeRequest>>(x => x[0] == bulk));
        // The skipped request is counted as one retry.
        Assert.Equal(1, skipped.Retries);
        // The matched error turns the rejected request into TransferNotPossible.
        Assert.Equal(ConnectivityProcessingState.TransferNotPossible, rejected.ProcessingState);
    }

    [Fact]
    public async Task AnUpdatedObjectGetsTheAdditionalKeyMappingsOfAnUpsert()
    {
        var request = Request("Product", CrudOperationType.Update);
        var mapping = new ModelKeyMapping { ErpPrimaryKey = request.PrimaryKey, ShopifyPrimaryKey = new ShopifyPrimaryKey(1, "gid://p/1"), ModelName = "Product", OperationType = CrudOperationType.Update };
        var inventoryItem = new ModelKeyMapping { ErpPrimaryKey = request.PrimaryKey, ShopifyPrimaryKey = new ShopifyPrimaryKey(1, "gid://i/1"), ModelName = "InventoryItem", OperationType = CrudOperationType.Update };
        // Additional mappings are requested for Upsert even though the result belongs to an
        // Update.
        _additionalMappings.ProvideAdditionalModelKeyMappingsAsync("Product", CrudOperationType.Upsert, Arg.Any<IModelKeyMapping[]>()).Returns([inventoryItem]);

        await _responseHandler.ProcessTransferResultAsync(CrudOperationType.Update, "Product", [request], TransferResult.Success([mapping]));

        // The extra inventory item mapping reaches UpdatePrimaryKeyMappingsAsync.
        await _objectCreation.Received(1).UpdatePrimaryKeyMappingsAsync(Arg.Is<IEnumerable<IModelKeyMapping>>(x => x.Contains(inventoryItem)));
    }

    [Fact]
    public void RetryBackoffDoublesUpToAnHour()
    {
        // Zero retries give one minute, four give eight minutes, and forty are capped at sixty
        // minutes instead of growing further.
        Assert.Equal(TimeSpan.FromMinutes(1), RetryPolicy.ComputeBackoff(0));
        Assert.Equal(TimeSpan.FromMinutes(8), RetryPolicy.ComputeBackoff(4));
        Assert.Equal(TimeSpan.FromMinutes(60), RetryPolicy.ComputeBackoff(40));
        // A request with no retries yet is never exhausted; one that has reached MaxAttempts is.
        Assert.False(RetryPolicy.IsExhausted(null));
        Assert.True(RetryPolicy.IsExhausted(RetryPolicy.MaxAttempts));
    }

    /// <summary>
    /// Defaults to Update and reuses the request's key instance and shop 1, so transfers and error
    /// writes see the same key that the assertions use.
    /// </summary>
    private static IShopifyTransferObject TransferObject(IConnectivityChangeRequest request, CrudOperationType operationType = CrudOperationType.Update) =>
        new ShopifyTransferObject { ModelName = request.ModelName, OperationType = operationType, ErpPrimaryKey = request.PrimaryKey, Model = new object(), ShopId = 1 };
}
