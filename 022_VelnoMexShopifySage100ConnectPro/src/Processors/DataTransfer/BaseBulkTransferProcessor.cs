/*
 * Runs a bulk operation of the given CRUD type against Shopify in stages: a subclass turns the
 * batch of transfer objects into option objects, these are written into one JSONL file, the file
 * is pushed through a staged upload, and the subclass then starts the bulk operation from the
 * upload's key. A stage that yields nothing ends the run with a TransferResult.Error carrying that
 * stage's error type. Only a non-blank bulk operation id reaching the end yields
 * TransferResult.Bulk. The per-shop file upload client is shared between building the options and
 * requesting the staged target, while the file content itself goes through the inherited
 * BulkFileClient.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Parser;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataTransfer;

/// <summary>
/// Subclasses fix TCreateOptions and supply the two abstract steps; the staging and upload sequence
/// in ProcessAsync is common to all of them.
/// </summary>
internal abstract class BaseBulkTransferProcessor<TCreateOptions> : BaseTransferProcessor
{
    /// <summary>
    /// Receives the same file upload client that ProcessAsync later uses to request the staged
    /// target; a null or empty array stops the run with a DataSource error.
    /// </summary>
    protected abstract Task<TCreateOptions[]> GetUpsertOptionsAsync(CrudOperationType operationType, SortedList<int, IShopifyTransferObject> transferObjects, IFileUploadClient fileClient);
    /// <summary>
    /// The uploadPath is the value of the staged target's "Key" upload parameter, not the generated
    /// file name.
    /// </summary>
    protected abstract Task<BulkOperationContainerDto> TransferAsync(short shopId, CrudOperationType operationType, string uploadPath);
    
    protected BaseBulkTransferProcessor(ILogger logger, JsonLParser jsonLParser, IBulkFileClient bulkFileClient, IGraphQLClientFactory clientFactory) : base(logger, jsonLParser, bulkFileClient, clientFactory)
    {
    }

    public override async Task<ITransferResult> ProcessAsync(short shopId, string modelName, CrudOperationType crudOperationType, ConnectivityProcessingState processingState, CrudOperationType operationType, SortedList<int, IShopifyTransferObject> transferObjects)
    {
        // An empty or null batch succeeds with no results, before any client is requested.
        if (transferObjects.IsNullOrEmpty())
        {
            return TransferResult.Success([]);
        }

        //Step 1: Get a set of NewShopifyEntity (options needed to perform the operation)
        var fileClient = ClientFactory.GetFileUploadClient(shopId);
        var upsertOptions = await GetUpsertOptionsAsync(operationType, transferObjects, fileClient);
        if (upsertOptions.IsNullOrEmpty())
        {
            // Single requires every object in the batch to share one model name for the message to
            // be built.
            var modelNames = transferObjects.Select(x => x.Value.ModelName).Distinct().Single();
            var payloadIds = string.Join(", ", transferObjects.Select(x => x.Value.ErpPrimaryKey.ToString()).ToArray());
            return TransferResult.Error(ProcessingErrorType.DataSource, $"Unable to get CreateOptions ({modelNames}) for '{payloadIds}'!");
        }

        //Step 2: Serialize the NewShopifyEntity[] into a JsonLine file (for staging)
        var jsonLFile = JsonLParser.GenerateJsonLFile(upsertOptions, operationType);
        if (string.IsNullOrEmpty(jsonLFile))
        {
            var modelNames = transferObjects.Select(x => x.Value.ModelName).Distinct().Single();
            var payloadIds = string.Join(", ", transferObjects.Select(x => x.Value.ErpPrimaryKey.ToString()).ToArray());
            return TransferResult.Error(ProcessingErrorType.DataSource, $"Unable to deserialize CreateOptions ({modelNames}) for '{payloadIds}'!");
        }

        //Step 3a: Prepare for staged upload
        var fileName = Guid.NewGuid().ToString("N");
        // The name is 32 hex digits with no hyphens, so each call stages a fresh file.
        var uploadBulkParameter = await fileClient.CreateStagedUploadAsync(fileName, CancellationToken.None);
        if (uploadBulkParameter.StagedTargets.IsNullOrEmpty())
        {
            return TransferResult.Error(ProcessingErrorType.BulkOperation, "Unable to get permission to upload bulk parameter file");
        }

        //Step 3b: Staged upload
        var uploadTarget = uploadBulkParameter.StagedTargets!.Single();
        if (uploadTarget.UploadParameters == null || uploadTarget.UploadParameters.IsNullOrEmpty())
        {
            return TransferResult.Error(ProcessingErrorType.BulkOperation, "No upload permission found!");
        }

        var uploadResult = await BulkFileClient.UploadBulkVariablesAsync(uploadTarget, jsonLFile);
        if (!uploadResult)
        {
            Logger.LogError("No upload permission found!");
            return TransferResult.Error(ProcessingErrorType.BulkOperation, "No upload permission found!");
        }

        // The parameter name is matched case-insensitively, so "key" or "KEY" is also found.
        var key = uploadTarget.UploadParameters.FirstOrDefault(x => x.Name.Equals("Key", StringComparison.OrdinalIgnoreCase))?.Value;
        if (string.IsNullOrWhiteSpace(key))
        {
            const string message = "No upload path given!";
            Logger.LogError(message);
            return TransferResult.Error(ProcessingErrorType.FileSystem, message);
        }

        //Step 3c: The actual transfer
        var result = await TransferAsync(shopId, operationType, key);
        var id = result.BulkOperation.BulkOperation.Id;
        // On success the operation id is paired with the original transfer objects rather than
        // per-object results.
        return String.IsNullOrWhiteSpace(id) ? TransferResult.Error(ProcessingErrorType.BulkOperation, "Unable get a ShopifyId for the bulk operation!") : TransferResult.Bulk(id, transferObjects);
    }
}
