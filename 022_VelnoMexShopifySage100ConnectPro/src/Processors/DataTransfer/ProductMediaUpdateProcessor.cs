/*
 * Brings product image changes into line with the shop, one batch at a time. ProcessAsync first
 * has ProductMediaUpdates sort the transfer objects into replacements, alt text updates and
 * unusable entries. It then reads the preview URLs of all replacement files at once, rebuilds
 * media product by product, updates alt texts product by product, and only then straightens the
 * media order of the touched products. Every step adds to one shared problem list keyed by
 * transfer key, and the rebuilt medium ids feed both the order straightener and the key mappings
 * of the result. A failing item never stops the others; it lands among the failed objects for a
 * retry.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.DataTransfer.Sdk.Contracts.TransferProcessors;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.File;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Media;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Media;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Media;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataTransfer;

/// <summary>
///     Carries an exchange of product images over to the shop.
///     An exchange is rebuilt rather than edited: a new medium is created for
///     every exchanged image - and only there - and the old one of exactly that image removed.
///     Every image that stays as it is keeps its medium id. Only after the whole
///     assignment has been brought in line the media order of the touched products is straightened.
/// </summary>
internal class ProductMediaUpdateProcessor(IGraphQLClientFactory clientFactory, ProductMediaOrderStraightener orderStraightener, ILogger<ProductMediaUpdateProcessor> logger) : ITransferProcessor
{
    #region ITransferProcessor Members

    /// <summary>
    /// Claims only Update operations on the ProductMedia model, with the name compared
    /// case-insensitively; the processing state and the transfer objects play no part in the
    /// decision.
    /// </summary>
    public Task<bool> CanHandleAsync(string modelName, CrudOperationType operationType, ConnectivityProcessingState processingState, SortedList<int, IShopifyTransferObject> transferObject) => Task.FromResult(modelName.Equals(nameof(Model.Sdk.DataTransfer.Models.ProductMedia), StringComparison.OrdinalIgnoreCase) && operationType == CrudOperationType.Update);

    public async Task<ITransferResult> ProcessAsync(short shopId, string modelName, CrudOperationType crudOperationType, ConnectivityProcessingState processingState, CrudOperationType operationType, SortedList<int, IShopifyTransferObject> transferObjects)
    {
        // The plan's unusable entries are already problems, so they start the list that every
        // later step appends to.
        var plan = ProductMediaUpdates.Plan(transferObjects);
        var problems = plan.Unusable.ToList();

        // Preview URLs are fetched before any medium is touched, in one status query for all
        // replacement files of the batch.
        var previewUrls = await ReadPreviewUrlsAsync(shopId, plan);

        // Keyed by transfer object, this holds the new medium id of each successful rebuild and
        // later becomes the key mappings of the result.
        var rebuiltMediaIds = new Dictionary<IShopifyTransferObject, string>();
        // Maps each removed medium id to its successor, case-insensitively, and is handed to the
        // order straightener.
        var newMediaIdsByOldMediaId = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // Replacements are grouped by product so each product's exchanges run together; products
        // are processed one after another, each awaited before the next.
        foreach (var productGroup in plan.Replacements.GroupBy(x => x.ProductId))
        {
            await RebuildProductAsync(shopId, productGroup.Key, productGroup.ToArray(), previewUrls, transferObjects, rebuiltMediaIds, newMediaIdsByOldMediaId, problems);
        }

        // Runs after the rebuilds; its count lets BuildResult tell a partial success from a
        // complete failure.
        var updatedAltTexts = await UpdateAltTextsAsync(shopId, plan, problems);

        // Runs last, once every medium of the batch is in its final state, and covers every
        // product in the plan, including those whose updates failed.
        await orderStraightener.StraightenAsync(shopId, TouchedProductIds(plan), newMediaIdsByOldMediaId, CancellationToken.None);

        if (rebuiltMediaIds.Count > 0)
        {
            logger.LogInformation("Rebuilt {MediaCount} product medium(s) for shop {ShopId} because their image content was exchanged.", rebuiltMediaIds.Count, shopId);
        }

        return BuildResult(shopId, transferObjects, rebuiltMediaIds, updatedAltTexts, problems);
    }

    #endregion

    /// <summary>
    ///     Carries every acknowledged alt text over to its medium via the shop admin.
    /// </summary>
    /// <returns>How many mediums actually got their alt text.</returns>
    private async Task<int> UpdateAltTextsAsync(
        short shopId,
        ProductMediaUpdatePlan plan,
        List<ProductMediaUpdateProblem> problems)
    {
        // With nothing to update, no client is created and zero is returned.
        if (plan.AltTextUpdates.Length == 0)
        {
            return 0;
        }

        var mediaClient = clientFactory.GetProductMediaClient(shopId);
        var updated = 0;

        // One call per product sends all of its alt texts; product ids are grouped
        // case-insensitively.
        foreach (var productGroup in plan.AltTextUpdates.GroupBy(x => x.ProductId, StringComparer.OrdinalIgnoreCase))
        {
            var altTexts = productGroup.Select(x => new ProductMediumAltText(x.MediaId, x.AltText)).ToArray();
            var updatedMediaIds = await mediaClient.UpdateProductMediaAltTextsAsync(productGroup.Key, altTexts);
            // Each update that SelectUnacknowledged returns becomes a problem for its transfer key
            // and is not counted as updated.
            var unacknowledged = ProductMediaUpdates.SelectUnacknowledged(productGroup, updatedMediaIds);
            foreach (var update in unacknowledged)
            {
                problems.Add(new ProductMediaUpdateProblem(update.TransferKey, $"the shop did not report product medium '{update.MediaId}' as updated, its alt text stays as it was"));
            }

            // For example, 4 alt texts sent with 1 unacknowledged adds 3.
            updated += altTexts.Length - unacknowledged.Length;
        }

        if (updated > 0)
        {
            logger.LogInformation("Carried the alt text over to {MediaCount} product medium(s) for shop {ShopId}.", updated, shopId);
        }

        return updated;
    }

    /// <summary>
    ///     Gets every touched product - each got a new medium or a changed alt text. They are
    ///     the only ones whose media order has to be straightened.
    /// </summary>
    private static string[] TouchedProductIds(ProductMediaUpdatePlan plan) => plan.Replacements.Select(x => x.ProductId).Concat(plan.AltTextUpdates.Select(x => x.ProductId)).Distinct(StringComparer.Ordinal).ToArray();

    /// <summary>
    ///     Gets the shop hosted image URL for every file in the plan that already carries a
    ///     preview.
    /// </summary>
    private async Task<Dictionary<string, string>> ReadPreviewUrlsAsync(short shopId, ProductMediaUpdatePlan plan)
    {
        // A file shared by several replacements is queried only once, and an empty plan skips the
        // shop call entirely.
        var fileIds = plan.Replacements.Select(x => x.FileId).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        var previewUrls = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        if (fileIds.Length == 0)
        {
            return previewUrls;
        }

        var statuses = await clientFactory.GetFileUploadClient(shopId).GetFilesStatusesAsync(fileIds);
        // No answer or no nodes leaves the dictionary empty, so every replacement later fails with
        // a missing-preview problem.
        if (statuses?.Nodes is not { Count: > 0 } nodes)
        {
            return previewUrls;
        }

        foreach (var status in nodes)
        {
            var previewUrl = status.Preview?.Image?.Url;
            // Statuses without a file id or a URL are left out, which makes their replacements
            // count as not ready; a repeated file id keeps the last URL.
            if (!string.IsNullOrWhiteSpace(status.FileId) && !string.IsNullOrWhiteSpace(previewUrl))
            {
                previewUrls[status.FileId] = previewUrl;
            }
        }

        return previewUrls;
    }

    /// <summary>
    ///     Creates the new medium for every exchanged image a product carries and removes the
    ///     old one of exactly that image. One file not yet carrying its preview, or one the
    ///     shop cannot turn into a medium, leaves that medium as it is - a failure of its own.
    /// </summary>
    private async Task RebuildProductAsync(short shopId, string productId, ProductMediaReplacement[] replacements, Dictionary<string, string> previewUrls, SortedList<int, IShopifyTransferObject> transferObjects, Dictionary<IShopifyTransferObject, string> rebuiltMediaIds, Dictionary<string, string> newMediaIdsByOldMediaId, List<ProductMediaUpdateProblem> problems)
    {
        var mediaClient = clientFactory.GetProductMediaClient(shopId);
        foreach (var replacement in replacements)
        {
            // Each replacement stands alone: a missing preview or a blank new id skips only that
            // one and records a problem for its transfer key.
            if (!previewUrls.TryGetValue(replacement.FileId, out var previewUrl))
            {
                problems.Add(new ProductMediaUpdateProblem(replacement.TransferKey, $"file '{replacement.FileId}' carries no preview yet, so there is no new content to build from"));
                continue;
            }

            // Created first, removed after: a medium is never gone before its successor exists
            var newMediaId = await mediaClient.AddProductMediumAsync(productId, previewUrl, replacement.AltText);
            if (string.IsNullOrWhiteSpace(newMediaId))
            {
                problems.Add(new ProductMediaUpdateProblem(replacement.TransferKey, $"the shop created no new medium for file '{replacement.FileId}', the old one stays in place"));
                continue;
            }

            // Only the old medium of this very replacement is removed, so the product's other
            // media keep their ids.
            await mediaClient.RemoveProductMediaAsync(productId, [replacement.OldMediaId]);

            // Recorded only once the old medium's removal has been requested, so the straightener
            // and the mappings see just the replacements that got this far.
            newMediaIdsByOldMediaId[replacement.OldMediaId] = newMediaId;
            // The transfer key must exist in transferObjects; the SortedList indexer throws
            // KeyNotFoundException otherwise.
            rebuiltMediaIds[transferObjects[replacement.TransferKey]] = newMediaId;
        }
    }

    /// <summary>
    ///     Builds the transfer result. Mappings are only written for the media that were
    ///     actually rebuilt.
    /// </summary>
    private ITransferResult BuildResult(short shopId, SortedList<int, IShopifyTransferObject> transferObjects, Dictionary<IShopifyTransferObject, string> rebuiltMediaIds, int updatedAltTexts, List<ProductMediaUpdateProblem> problems)
    {
        // Built even when problems exist, so a partial success still records the rebuilt media.
        var modelKeyMappings = ProductMediaUpdates.BuildRebuildMappings(shopId, rebuiltMediaIds);
        if (problems.Count == 0)
        {
            return TransferResult.Success(modelKeyMappings);
        }

        var reasonsDescription = string.Join(" | ", problems.Select(x => x.Description));
        // When nothing was rebuilt and no alt text was updated, the batch is reported as a single
        // error rather than a partial success.
        if (rebuiltMediaIds.Count == 0 && updatedAltTexts == 0)
        {
            return TransferResult.Error(ProcessingErrorType.ApplicativeBusinessError, $"{problems.Count} image assignment(s) could not be brought in line, the articles keep showing what " + $"they showed before: {reasonsDescription}");
        }

        logger.LogWarning("{Count} image assignment(s) for shop {ShopId} were skipped and are retried: {Reasons}", problems.Count, shopId, reasonsDescription);

        // A set, because one transfer key can carry several problems. For example, keys 1, 2 and 3
        // with two problems on key 2 give succeeded {1, 3} and failed {2}.
        var failedTransferKeys = problems.Select(x => x.TransferKey).ToHashSet();
        var succeededTransferObjects = new SortedList<int, IShopifyTransferObject>();
        var failedTransferObjects = new SortedList<int, IShopifyTransferObject>();
        // Every transfer object lands in exactly one of the two lists and keeps its original key.
        foreach (var (transferKey, transferObject) in transferObjects)
        {
            if (failedTransferKeys.Contains(transferKey))
            {
                failedTransferObjects.Add(transferKey, transferObject);
            }
            else
            {
                succeededTransferObjects.Add(transferKey, transferObject);
            }
        }

        return TransferResult.PartiallySucceeded(succeededTransferObjects, failedTransferObjects, modelKeyMappings);
    }
}
