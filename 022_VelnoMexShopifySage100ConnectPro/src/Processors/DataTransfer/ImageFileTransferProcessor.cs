/*
 * Uploads a batch of image files to Shopify in three stages: it requests staged upload targets,
 * sends each file's content to its target, then registers the uploaded content as Shopify files.
 * Each step is matched by position: staged target i belongs to upload request i, and created file
 * i belongs to succeeded upload i. This is why both count checks stop the batch on a mismatch.
 * Before any Shopify call, a per-shop image preparation is chosen and storage availability is
 * awaited. The result maps each original transfer-object index to its new file id and carries the
 * objects whose content upload failed.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Media;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer.Models;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.File;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.Response;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Files;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Media;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.Media;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Parser;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataTransfer;

/// <summary>
/// Implementation for the data transfer of <see cref="ImageFile" /> objects.
/// </summary>
internal class ImageFileTransferProcessor : BaseTransferProcessor
{
    /// <summary>
    /// Chosen per shop on each ProcessAsync call; kept as an array so every call selects from the
    /// same set.
    /// </summary>
    private readonly IArticleImagePreparation[] _imagePreparations;

    private readonly ImageContentUploader _contentUploader;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="jsonLParser">The <see cref="JsonLParser"/> to create.</param>
    /// <param name="bulkFileClient">The <see cref="IBulkFileClient" /> to use.</param>
    /// <param name="clientFactory">The <see cref="IGraphQLClientFactory" /> to create the used <see cref="IFileUploadClient"/>.</param>
    /// <param name="imagePreparations">Context-owned preparations that make sure shared image files exist before they are uploaded.</param>
    /// <param name="contentUploader">The <see cref="ImageContentUploader"/> that PUTs the file content to its staged target.</param>
    /// <param name="logger">The <see cref="ILogger{TCategoryName}" /> to use.</param>
    public ImageFileTransferProcessor(JsonLParser jsonLParser, IBulkFileClient bulkFileClient,
        IGraphQLClientFactory clientFactory,
        IEnumerable<IArticleImagePreparation> imagePreparations,
        ImageContentUploader contentUploader,
        ILogger<ImageFileTransferProcessor> logger)
        : base(logger, jsonLParser, bulkFileClient, clientFactory)
    {
        // Enumerates the injected sequence once, at construction.
        _imagePreparations = imagePreparations.ToArray();
        _contentUploader = contentUploader;
    }

    /// <inheritdoc />
    public override Task<bool> CanHandleAsync(string modelName, CrudOperationType operationType,
        ConnectivityProcessingState processingState,
        SortedList<int, IShopifyTransferObject> transferObject)
    {
        // Claims only waiting Create operations on ImageFile models, matching the model name
        // case-insensitively; the transfer objects themselves are not inspected here.
        return Task.FromResult(
            modelName.Equals(nameof(ImageFile), StringComparison.OrdinalIgnoreCase)
            && processingState == ConnectivityProcessingState.Waiting
            && operationType == CrudOperationType.Create);
    }

    /// <inheritdoc />
    public override async Task<ITransferResult> ProcessAsync(short shopId,
        string modelName,
        CrudOperationType crudOperationType,
        ConnectivityProcessingState processingState,
        CrudOperationType operationType,
        SortedList<int, IShopifyTransferObject> transferObjects)
    {
        // Each request keeps its key from the sorted list, so later results can be mapped back to
        // the original entry; models that are not ImageFile are skipped without notice.
        List<ImageUploadRequest> uploadRequests = new();
        foreach ((int index, IShopifyTransferObject transferObject) in transferObjects)
        {
            if (transferObject.Model is ImageFile file)
            {
                uploadRequests.Add(ImageUploadRequest.From(index, file));
            }
        }

        // A batch with no ImageFile models ends here with an error result, before any preparation
        // or Shopify call.
        if (uploadRequests.Count == 0)
        {
            return TransferResult.Error(ProcessingErrorType.Unknown, "No image file to upload!");
        }

        IArticleImagePreparation selection = ArticleImagePreparationSelector.Select(_imagePreparations, shopId);
        Logger.LogDebug("Uploading {Count} image file(s) for shop {ShopId} with '{Preparation}'.",
            uploadRequests.Count, shopId, selection.Name);
        // Runs before staging so the selected preparation's storage is available for the content
        // uploads below.
        await ImageStorageGate.EnsureAvailableAsync(selection, shopId).ConfigureAwait(false);

        // The same client serves both the staged upload and the file creation.
        IFileUploadClient fileUploadClient = ClientFactory.GetFileUploadClient(shopId);
        StagedUploadDto stagedResult = await fileUploadClient
            .CreateImagesUploadAsync(uploadRequests.Select(x => x.Info).ToArray()).ConfigureAwait(false);
        StagedUploadTarget[] stagedTargets = stagedResult.StagedTargets;
        // An empty or missing target list throws instead of returning an error result.
        if (stagedTargets.IsNullOrEmpty())
        {
            throw new InvalidOperationException("Unable to create upload request at shopify");
        }

        // For example, 3 requests with 2 targets throws here, and no content at all is sent.
        if (stagedTargets.Length != uploadRequests.Count)
        {
            throw new InvalidOperationException(
                $"Shopify returned {stagedTargets.Length} upload target(s) for {uploadRequests.Count} requested file(s) - " +
                "the assignment of target to file would be guesswork, so no file of this batch is uploaded.");
        }

        // Pairs each successful upload with its target's resource URL; stillWaiting collects
        // failed ones under their original index.
        List<(ImageUploadRequest Upload, string ResourceUrl)> succeeded = new();
        SortedList<int, IShopifyTransferObject> stillWaiting = new();
        for (int i = 0; i < uploadRequests.Count; i++)
        {
            ImageUploadRequest upload = uploadRequests[i];
            StagedUploadTarget stagedTarget = stagedTargets[i];

            // A false result for one file does not stop the loop; the remaining files are still
            // attempted.
            bool uploaded = await _contentUploader.IsContentUploadedAsync(
                selection, shopId, stagedTarget, upload.Source, upload.Info.MimeType).ConfigureAwait(false);
            if (uploaded)
            {
                succeeded.Add((upload, stagedTarget.ResourceUrl));
                continue;
            }

            // The index came from transferObjects' own keys, so the lookup normally succeeds.
            if (transferObjects.TryGetValue(upload.Index, out IShopifyTransferObject? transferObject))
            {
                stillWaiting.Add(upload.Index, transferObject);
            }
        }

        // Only a batch where every upload failed ends in an error; a partial success continues
        // with the files that made it.
        if (succeeded.Count == 0)
        {
            return TransferResult.Error(ProcessingErrorType.ShopifyRequestFailed,
                "No image file of this batch could be uploaded!");
        }

        // Built in the same order as succeeded, so created file i can be assigned back by
        // position.
        CreateFileInfo[] createFileInfos = succeeded.Select(x =>
            new CreateFileInfo(x.Upload.Info.FileName, x.ResourceUrl, x.Upload.Info.Title, "IMAGE")).ToArray();
        FilesCreateDto? resultCreateFiles = await fileUploadClient
            .CreateFilesAsync(createFileInfos).ConfigureAwait(false);
        // At this point content has already been sent to the staged targets, but no file id is
        // recorded.
        if (resultCreateFiles == null || resultCreateFiles.Files.IsNullOrEmpty())
        {
            return TransferResult.Error(ProcessingErrorType.ShopifyRequestFailed, "Unable to create files!");
        }

        // A count mismatch makes the positional assignment below unreliable, so it returns an
        // error result instead of guessing.
        if (resultCreateFiles.Files.Length != succeeded.Count)
        {
            return TransferResult.Error(ProcessingErrorType.ShopifyRequestFailed,
                $"Shopify created {resultCreateFiles.Files.Length} file(s) for {succeeded.Count} uploaded file(s) - the " +
                "assignment of file id to image is not reliable.");
        }

        // For example, succeeded indexes 0 and 2 with created files [A, B] give {0: A, 2: B}; the
        // keys are unique because they are sorted-list keys.
        SortedList<int, string> fileIdsToObjectIndex = new();
        for (int i = 0; i < succeeded.Count; i++)
        {
            fileIdsToObjectIndex.Add(succeeded[i].Upload.Index, resultCreateFiles.Files[i].Id);
        }

        // A fresh id is generated per batch; all original transfer objects are passed along with
        // the id map and the ones still waiting.
        return TransferResult.BatchWaiting(Guid.NewGuid(), transferObjects, fileIdsToObjectIndex, stillWaiting);
    }
}
