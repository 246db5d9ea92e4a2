/*
 * Updates Shopify image files in a batch. Each ImageFile in the transfer list becomes an upload
 * request, and Shopify is asked for one staged upload target per request. The content is streamed
 * into each target, and the images whose upload worked are then updated through the image file
 * client, with the target's resource URL as their source. The shop's image preparation is selected
 * once and handed to both the storage gate and the uploader. Results are reported by record number
 * as success, partial success or a warning error.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Media;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer.Models;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.File;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.Response;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Media;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.Media;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Parser;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataTransfer;

/// <summary>
/// Uploads the content of image files to staged upload targets at shopify and afterwards
/// updates the image files via graphQl, so that they point to the uploaded content.
/// </summary>
internal class ImageFileUpdateProcessor : BaseTransferProcessor
{
    /// <summary>
    /// Materialised once from the injected sequence, so every call selects from the same fixed
    /// array.
    /// </summary>
    private readonly IArticleImagePreparation[] _imagePreparations;
    private readonly ImageContentUploader _contentUploader;

    /// <summary>
    /// Initializes a new instance of <see cref="ImageFileUpdateProcessor"/>.
    /// </summary>
    public ImageFileUpdateProcessor(
        JsonLParser jsonLParser,
        IBulkFileClient bulkFileClient,
        IGraphQLClientFactory clientFactory,
        IEnumerable<IArticleImagePreparation> imagePreparations,
        ImageContentUploader contentUploader,
        ILogger<ImageFileUpdateProcessor> logger) : base(logger, jsonLParser, bulkFileClient, clientFactory)
    {
        _imagePreparations = imagePreparations.ToArray();
        _contentUploader = contentUploader;
    }

    /// <summary>
    /// Accepts only Update operations in the Waiting state for the ImageFile model name, matched
    /// case-insensitively; the transfer objects themselves are not inspected, so the batch may
    /// still hold other models.
    /// </summary>
    public override Task<bool> CanHandleAsync(
        string modelName,
        CrudOperationType operationType,
        ConnectivityProcessingState processingState,
        SortedList<int, IShopifyTransferObject> transferObject)
    {
        return Task.FromResult(modelName.Equals(nameof(ImageFile), StringComparison.OrdinalIgnoreCase)
            && processingState == ConnectivityProcessingState.Waiting
            && operationType == CrudOperationType.Update);
    }

    public override async Task<ITransferResult> ProcessAsync(
        short shopId,
        string modelName,
        CrudOperationType crudOperationType,
        ConnectivityProcessingState processingState,
        CrudOperationType operationType,
        SortedList<int, IShopifyTransferObject> transferObjects)
    {
        // Record numbers travel with each request so results can be keyed by the same numbers as
        // the incoming sorted list; entries whose Model is not an ImageFile are skipped and end up
        // in neither the mappings nor the failed list.
        var uploadRequests = new List<(int RecordNumber, IShopifyTransferObject TransferObject, ImageUploadRequest Request)>();
        foreach (var (recordNumber, transferObject) in transferObjects)
        {
            if (transferObject.Model is ImageFile image)
            {
                uploadRequests.Add((recordNumber, transferObject, ImageUploadRequest.From(recordNumber, image)));
            }
        }

        if (uploadRequests.Count == 0)
        {
            // An empty batch succeeds without selecting a preparation or contacting Shopify.
            return TransferResult.Success(Array.Empty<IModelKeyMapping>());
        }

        // The preparation is chosen per shop, and the gate is awaited before any staged target is
        // created, so if the gate throws nothing has been requested at Shopify yet.
        var preparation = ArticleImagePreparationSelector.Select(_imagePreparations, shopId);
        await ImageStorageGate.EnsureAvailableAsync(preparation, shopId);

        Logger.LogDebug(
            "Updating {Count} image file(s) for shop {ShopId} with '{Preparation}'.",
            uploadRequests.Count, shopId, preparation.Name);

        // 1. Create the staged targets the images will be written to.
        var fileClient = ClientFactory.GetFileUploadClient(shopId);
        var targets = await fileClient.CreateImagesUploadAsync(uploadRequests.Select(x => x.Request.Info).ToArray());
        if (targets.StagedTargets.IsNullOrEmpty())
        {
            throw new InvalidOperationException("Unable to create upload request at shopify");
        }

        // Targets are paired with requests purely by position, so the counts must match; for
        // example, 3 requests and 2 targets throw here before any content is written.
        if (targets.StagedTargets.Length != uploadRequests.Count)
        {
            throw new InvalidOperationException(
                $"Shopify returned {targets.StagedTargets.Length} upload target(s) for {uploadRequests.Count} file(s) to update - the " +
                "assignment of target to image would be guesswork, so no content of this batch is uploaded.");
        }

        var mappings = new SortedList<int, IShopifyTransferObject>();
        var failed = new SortedList<int, IShopifyTransferObject>();
        var updates = new List<ImageFile>();
        for (var i = 0; i < uploadRequests.Count; i++)
        {
            var (recordNumber, transferObject, request) = uploadRequests[i];
            var target = targets.StagedTargets[i];

            // 2. Stream the content into its target.
            var uploaded = await _contentUploader.IsContentUploadedAsync(preparation, shopId, target, request.Source, request.Info.MimeType);
            // A failed upload only moves that record to the failed list; the loop carries on with
            // the remaining images.
            if (!uploaded)
            {
                failed.Add(recordNumber, transferObject);
                continue;
            }

            var image = (ImageFile)transferObject.Model;
            // The image's source is set to the staged target's resource URL, which is what the
            // later update sends to Shopify.
            image.OriginalSource = target.ResourceUrl;
            mappings.Add(recordNumber, transferObject);
            updates.Add(image);
        }

        // If every upload failed, no update call is made and the whole batch becomes a warning.
        if (updates.Count == 0)
        {
            return TransferResult.Error(
                ProcessingErrorType.Warning,
                "No image content of this batch could be uploaded, so no file was updated!");
        }

        // 3. update: The images are updated at their file container via graphQl - their
        // address is the one of the staged target they have been filled at.
        var imageClient = ClientFactory.GetImageFileClient(shopId);
        var updateResult = await imageClient.UpdateFilesAsync(updates.ToArray());

        // A missing UpdateFiles payload or an empty file list counts as failure even though
        // content was already uploaded; the response's user messages are returned, falling back to
        // a generic text.
        if (updateResult.UpdateFiles?.Files.IsNullOrEmpty() ?? true)
        {
            return TransferResult.Error(
                ProcessingErrorType.Warning,
                updateResult.GetUserMessages() ?? "Error!");
        }

        // Mappings are built only from uploaded records, with the Shopify key scoped to the shop.
        var mappingResults = mappings.Values.Select(x => new ModelKeyMapping
        {
            ShopifyPrimaryKey = new ShopifyPrimaryKey(shopId, x.ShopifyIdentifier),
            OperationType = x.OperationType,
            ErpPrimaryKey = x.ErpPrimaryKey,
            ModelName = x.ModelName
        }).ToArray();

        if (failed.Count == 0)
        {
            return TransferResult.Success(mappingResults);
        }

        // For example, with three images where one upload failed, two records go to mappings and
        // one to failed, and the result is a partial success.
        return TransferResult.PartiallySucceeded(mappings, failed, mappingResults);
    }
}
