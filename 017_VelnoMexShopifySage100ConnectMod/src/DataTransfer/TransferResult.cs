/*
 * Models the outcome of one transfer attempt as one of seven nested result types, each made by a
 * static factory on the abstract base. Each type fixes IsOk through its base constructor:
 * ErrorTransferResult passes false and the other six pass true. IsOk alone therefore only
 * separates errors, and callers must check the concrete type to reach batch IDs, bulk IDs, skipped
 * objects or key mappings.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Processing;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;

public abstract class TransferResult(bool isOk) : ITransferResult
{
    public bool IsOk { get; } = isOk;

    /// <summary>
    /// Pairs the bulk ID with its transfer objects, the only two members this result holds.
    /// </summary>
    public static BulkProcessingTransferResult Bulk(string bulkId, SortedList<int, IShopifyTransferObject> transferObjects) =>
        new()
        {
            TransferObjects = transferObjects, Id = bulkId
        };

    /// <summary>
    /// A null skipped list becomes a new empty SortedList, so Skipped is never null here. For
    /// example, BatchWaiting(id, objs, ids) gives Skipped.Count == 0.
    /// </summary>
    public static BatchTransferResult BatchWaiting(
        Guid batchId, 
        SortedList<int, IShopifyTransferObject> transferObjects, 
        SortedList<int, string> shopifyIds,
        SortedList<int, IShopifyTransferObject>? skipped = null) =>
        new(batchId)
        {
            TransferObjects = transferObjects, 
            ShopifyIds = shopifyIds,
            Skipped = skipped ?? new SortedList<int, IShopifyTransferObject>()
        };

    /// <summary>
    /// Same null handling as BatchWaiting: omitting skipped gives an empty list rather than null.
    /// </summary>
    public static ProductOperationTransferResult ProductOperation(
        SortedList<int, IShopifyTransferObject> transferObjects, 
        SortedList<int, string> operationIds,
        SortedList<int, IShopifyTransferObject>? skipped = null) =>
        new()
        {
            TransferObjects = transferObjects,
            OperationIds = operationIds,
            Skipped = skipped ?? new SortedList<int, IShopifyTransferObject>()
        };

    /// <summary>
    /// Carries no data; only its type and IsOk true tell the caller the transfer was postponed.
    /// </summary>
    public static BulkPostponedTransferResult BulkPostponed() => new();
    
    /// <summary>
    /// Splits the objects into transferred and skipped lists and attaches key mappings; IsOk is
    /// still true.
    /// </summary>
    public static PartiallySucceededTransferResult PartiallySucceeded(
        SortedList<int, IShopifyTransferObject> transferred,
        SortedList<int, IShopifyTransferObject> skipped,
        IModelKeyMapping[] modelKeyMappings) =>
        new()
        {
            Transferred = transferred,
            Skipped = skipped,
            ModelKeyMappings = modelKeyMappings
        };

    /// <summary>
    /// Because of params, a call with no arguments gives an empty ModelKeyMappings array, not null.
    /// </summary>
    public static SuccessTransferResult Success(params IModelKeyMapping[] modelKeyMappings) =>
        new()
        {
            ModelKeyMappings = modelKeyMappings
        };

    /// <summary>
    /// This overload leaves ProcessingErrors null, and Exception stays null unless one is passed.
    /// </summary>
    public static ErrorTransferResult Error(ProcessingErrorType errorType, string message, Exception? exception = null) =>
        new()
        {
            ErrorType = errorType,
            Exception = exception,
            Message = message
        };

    /// <summary>
    /// Adds per-object processing errors alongside the overall error type and message.
    /// </summary>
    public static ErrorTransferResult Error(
        ProcessingErrorType errorType,
        IProcessingError[] processingErrors,
        string message, 
        Exception? exception = null) =>
        new()
        {
            ProcessingErrors = processingErrors,
            ErrorType = errorType,
            Exception = exception,
            Message = message
        };
    
    public class BatchTransferResult(Guid batchId) : TransferResult(true)
    {
        public required SortedList<int, IShopifyTransferObject> TransferObjects { get; init; }
        public required SortedList<int, string> ShopifyIds { get; init; }
        /// <summary>
        /// The empty default matters only when the type is built directly, because BatchWaiting
        /// always assigns Skipped.
        /// </summary>
        public SortedList<int, IShopifyTransferObject> Skipped { get; init; } = [];
        public Guid BatchProcessingId { get; init; } = batchId;
    }

    public class BulkPostponedTransferResult() : TransferResult(true);

    public class BulkProcessingTransferResult() : TransferResult(true)
    {
        public required string Id { get; init; }
        public required SortedList<int, IShopifyTransferObject> TransferObjects { get; init; }
    }

    public class ProductOperationTransferResult() : TransferResult(true)
    {
        public required SortedList<int, IShopifyTransferObject> TransferObjects { get; init; }
        public required SortedList<int, string> OperationIds { get; init; }
        /// <summary>
        /// As in BatchTransferResult, the empty default applies only outside the ProductOperation
        /// factory.
        /// </summary>
        public SortedList<int, IShopifyTransferObject> Skipped { get; init; } = [];
    }

    public class PartiallySucceededTransferResult() : TransferResult(true)
    {
        public required SortedList<int, IShopifyTransferObject> Transferred { get; init; }
        public required SortedList<int, IShopifyTransferObject> Skipped { get; init; }
        public required IModelKeyMapping[] ModelKeyMappings { get; init; }
    }

    public class SuccessTransferResult() : TransferResult(true)
    {
        public required IModelKeyMapping[] ModelKeyMappings { get; init; }
    }

    /// <summary>
    /// The only nested result that passes false, so IsOk is false for it alone.
    /// </summary>
    public class ErrorTransferResult() : TransferResult(false)
    {
        public required string Message { get; init; }
        public Exception? Exception { get; init; }
        public required ProcessingErrorType ErrorType { get; init; }
        /// <summary>
        /// Null unless the four-argument Error overload was used.
        /// </summary>
        public IProcessingError[]? ProcessingErrors { get; init; }
    }
}
