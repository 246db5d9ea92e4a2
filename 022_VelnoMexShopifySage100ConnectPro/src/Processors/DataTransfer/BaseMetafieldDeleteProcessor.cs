/*
 * Builds one identifier of owner id, namespace and key for each removed key of every container in
 * the batch, sends them to the shop's metafield client in fixed-size groups, and sums the non-null
 * deleted entries. The total is logged against the requested count, and success with no per-object
 * results is returned either way. A subclass only supplies the model name.
 */
using System.Linq;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using VelnoMex.Shopify.Sage100Connect.DataTransfer.Sdk.Contracts.TransferProcessors;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Metafield;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Metafields;
using Microsoft.Extensions.Logging;
using System.Threading;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataTransfer;

// Deletes the removed metafields of a model's records on their Shopify owners and reports how many were deleted.
internal abstract class BaseMetafieldDeleteProcessor : ITransferProcessor
{
    private readonly IGraphQLClientFactory _clientFactory;
    private readonly ILogger _logger;

    /// <summary>
    /// Compared case-insensitively with the incoming model name in CanHandleAsync.
    /// </summary>
    protected abstract string ModelName { get; }

    protected BaseMetafieldDeleteProcessor(IGraphQLClientFactory clientFactory, ILogger logger)
    {
        _clientFactory = clientFactory;
        _logger = logger;
    }

    /// <summary>
    /// Returns false for any other model or for any operation other than Delete.
    /// </summary>
    public Task<bool> CanHandleAsync(string modelName, CrudOperationType operationType, ConnectivityProcessingState processingState, SortedList<int, IShopifyTransferObject> transferObject)
        => Task.FromResult(modelName.Equals(ModelName, StringComparison.OrdinalIgnoreCase) && operationType == CrudOperationType.Delete);

    public async Task<ITransferResult> ProcessAsync(short shopId, string modelName, CrudOperationType crudOperationType, ConnectivityProcessingState processingState, CrudOperationType operationType, SortedList<int, IShopifyTransferObject> transferObjects)
    {
        // Every Model in the batch must be a MetafieldContainer; any other type throws
        // InvalidCastException when the sequence is enumerated.
        var containers = transferObjects.Values.Select(x => (MetafieldContainer)x.Model!);
        var identifiers = containers
            .SelectMany(container => container.RemovedKeys.Select(key => new MetaFieldIdentifier(container.OwnerId, key.Namespace, key.Key)))
            .ToArray();

        // With no removed keys anywhere in the batch, no metafield client is requested.
        if (identifiers.Length == 0)
        {
            return TransferResult.Success([]);
        }

        var metaFieldClient = _clientFactory.GetMetaFieldClient(shopId);

        // Identifiers are deleted in batches of 25.
        int removed = 0;
        // For example, 60 identifiers become groups of 25, 25 and 10, giving three delete calls.
        foreach (var chunk in identifiers.Chunk(25))
        {
            var deleteData = await metaFieldClient.DeleteMetaFieldsAsync(chunk, CancellationToken.None);
            // Identifiers whose value was never set on the owner are reported rather than errored, so a
            // repeated or partial cleanup still completes successfully.
            removed += deleteData.MetaFieldsDelete?.DeletedMetaFields?.Count(x => x != null) ?? 0;
        }

        _logger.LogInformation(
            "Removed {MetafieldCount} of {RequestedCount} requested {ModelName} metafield(s) in shop {ShopId}; the rest were not set on those owners.",
            removed, identifiers.Length, ModelName, shopId);

        // Success is returned even when fewer metafields were removed than requested.
        return TransferResult.Success([]);
    }
}
