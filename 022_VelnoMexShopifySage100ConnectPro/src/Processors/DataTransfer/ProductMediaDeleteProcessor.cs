/*
 * Plans the removals with ProductMediaRemovals, calls the shop once per planned product and
 * gathers every media id the shop reports as deleted. Each transfer object is then sorted. An
 * object the plan marks as not in the shop succeeds without a mapping. An object whose
 * ShopifyIdentifier is among the deleted ids succeeds as removed. Every other object, and every
 * object the plan leaves unresolved, fails. Nothing failed gives Success, nothing succeeded gives
 * Error, and a mix gives PartiallySucceeded with a warning.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using VelnoMex.Shopify.Sage100Connect.DataTransfer.Sdk.Contracts.TransferProcessors;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Media;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataTransfer;

/// <summary>
///     Removes the media of unassigned product images from their products, one call per product.
///     A medium that never reached the shop has nothing to remove; one without a product, or one the shop
///     does not report as removed, fails for a retry.
/// </summary>
internal class ProductMediaDeleteProcessor(IGraphQLClientFactory clientFactory, ILogger<ProductMediaDeleteProcessor> logger) : ITransferProcessor
{
    /// <summary>
    /// Only ProductMedia with DeleteMedia; the model name is matched case-insensitively.
    /// </summary>
    public Task<bool> CanHandleAsync(string modelName, CrudOperationType operationType, ConnectivityProcessingState processingState, SortedList<int, IShopifyTransferObject> transferObject) => Task.FromResult(modelName.Equals("ProductMedia", StringComparison.OrdinalIgnoreCase) && operationType == CrudOperationType.DeleteMedia);

    public async Task<ITransferResult> ProcessAsync(short shopId, string modelName, CrudOperationType crudOperationType, ConnectivityProcessingState processingState, CrudOperationType operationType, SortedList<int, IShopifyTransferObject> transferObjects)
    {
        var plan = ProductMediaRemovals.Plan(transferObjects);
        var mediaClient = clientFactory.GetProductMediaClient(shopId);
        // Ids are compared without regard to case. A null answer from the client adds nothing, so
        // that product's media end up failing.
        var removedMediaIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var removal in plan.Removals)
        {
            removedMediaIds.UnionWith(await mediaClient.RemoveProductMediaAsync(removal.ProductId, removal.MediaIds, CancellationToken.None) ?? []);
        }

        var failedTransferKeys = plan.Unresolved.Select(x => x.TransferKey).ToHashSet();
        var succeeded = new SortedList<int, IShopifyTransferObject>();
        var failed = new SortedList<int, IShopifyTransferObject>();
        var removed = new List<IShopifyTransferObject>();

        foreach (var (transferKey, transferObject) in transferObjects)
        {
            var isNotInShopify = plan.NotInShopify.Any(x => x.TransferKey == transferKey);
            // Removal is only tested for objects that are in the shop. An object without a
            // ShopifyIdentifier can never count as removed, so it fails.
            var isRemoved = !isNotInShopify && transferObject.ShopifyIdentifier is { } mediaId && removedMediaIds.Contains(mediaId);

            if (failedTransferKeys.Contains(transferKey) || (!isNotInShopify && !isRemoved))
            {
                failed.Add(transferKey, transferObject);
                continue;
            }

            succeeded.Add(transferKey, transferObject);
            if (isRemoved)
            {
                removed.Add(transferObject);
            }
        }

        // Mappings are built only for media actually removed, not for those planned as never in
        // the shop.
        var modelKeyMappings = ProductMediaRemovals.BuildRemovalMappings(shopId, removed);
        if (failed.Count == 0)
        {
            return TransferResult.Success(modelKeyMappings);
        }

        // Reasons come only from the plan's unresolved entries. Objects that fail because the shop
        // did not report them add no reason, so this text can be empty.
        var reasons = string.Join(" | ", plan.Unresolved.Select(x => x.Description));
        if (succeeded.Count == 0)
        {
            return TransferResult.Error(ProcessingErrorType.ApplicativeBusinessError, $"{failed.Count} product medium(s) could not be removed from the shop: {reasons}");
        }

        logger.LogWarning("{Count} product medium(s) of shop {ShopId} were not removed and are retried: {Reasons}", failed.Count, shopId, reasons);

        return TransferResult.PartiallySucceeded(succeeded, failed, modelKeyMappings);
    }
}
