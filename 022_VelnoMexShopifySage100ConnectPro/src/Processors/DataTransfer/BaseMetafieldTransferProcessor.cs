/*
 * Pushes a batch of metafield containers for one shop to Shopify, handling only this processor's
 * own model and only non-delete operations. Before the bulk payload is built, it makes sure the
 * metafield definitions exist for the owner type. It then deletes metafields whose source value
 * emptied and writes each owner's values beyond the bulk cap through direct set calls. The
 * remaining head of each owner's values becomes one MetaFieldsSetBatchOptions, and TransferAsync
 * hands the uploaded file path to the bulk metafield client.
 */
namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataTransfer;

using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Metafield;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.MetaFields;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Metafield;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Metafields;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Parser;
using Microsoft.Extensions.Logging;

internal abstract class BaseMetafieldTransferProcessor : BaseBulkTransferProcessor<MetaFieldsSetBatchOptions>
{
    /// <summary>
    /// Called once per upsert batch, before any delete or write, so the owner type's definitions
    /// are in place when values are set.
    /// </summary>
    private readonly MetafieldDefinitionInitializer definitionInitializer;

    /// <summary>
    /// Compared case-insensitively against each transfer object's ModelName in CanHandleAsync, and
    /// named in the deletion log.
    /// </summary>
    protected abstract string ModelName { get; }
    /// <summary>
    /// Used only as an argument to the definition initializer, together with OwnerType.
    /// </summary>
    protected abstract string OwnerModelName { get; }
    protected abstract string OwnerType { get; }

    protected BaseMetafieldTransferProcessor(
        JsonLParser jsonLParser,
        IBulkFileClient bulkFileClient,
        IGraphQLClientFactory clientFactory,
        MetafieldDefinitionInitializer definitionInitializer,
        ILogger logger)
        : base(logger, jsonLParser, bulkFileClient, clientFactory)
    {
        this.definitionInitializer = definitionInitializer;
    }

    // Only transfer objects of this processor's own model are handled, and deletes are not.
    public override Task<bool> CanHandleAsync(
        string modelName,
        CrudOperationType operationType,
        ConnectivityProcessingState processingState,
        SortedList<int, IShopifyTransferObject> transferObject)
    {
        // One object of another model rejects the whole batch; an empty list passes this check, so
        // the result then depends only on the operation type.
        if (transferObject.Any(x => !x.Value.ModelName.Equals(this.ModelName, StringComparison.OrdinalIgnoreCase)))
        {
            return Task.FromResult(false);
        }

        return Task.FromResult(operationType != CrudOperationType.Delete);
    }

    protected override async Task<MetaFieldsSetBatchOptions[]> GetUpsertOptionsAsync(
        CrudOperationType operationType,
        SortedList<int, IShopifyTransferObject> transferObjects,
        IFileUploadClient fileClient)
    {
        // Every transfer object's Model must be a MetafieldContainer; any other type makes this
        // cast throw InvalidCastException.
        var containers = transferObjects.Values.Select(x => (MetafieldContainer)x.Model).ToArray();
        // Single throws unless the objects belong to exactly one shop, so a batch that mixes
        // shops, or an empty one, fails here before any Shopify call.
        var shopId = transferObjects.Values.Select(x => x.ShopId).Distinct().Single();
        var metaFieldClient = this.ClientFactory.GetMetaFieldClient(shopId);

        await this.definitionInitializer.EnsureAsync(shopId, this.OwnerModelName, this.OwnerType, CancellationToken.None);

        // Deletions run before any value of this batch is written, whether by the surplus calls or
        // by the bulk file.
        await RemoveEmptiedMetafieldsAsync(metaFieldClient, containers, shopId);

        // The bulk file carries at most 25 metafields per owner; any beyond that are written separately.
        await WriteSurplusMetafieldsAsync(metaFieldClient, containers, shopId);

        // Builds one batch option per container, in transfer-object order, from the Head part of
        // SplitAtLimit only, since the Tail was written above; a container with no values yields
        // an empty MetaFields array.
        return containers
            .Select(container => new MetaFieldsSetBatchOptions
            {
                MetaFields = MetafieldBatches.SplitAtLimit(container.Values).Head.Select(value => new MetaFieldsSetOptions
                {
                    OwnerId = container.OwnerId,
                    Namespace = value.Namespace,
                    Key = value.Key,
                    Type = value.Type,
                    Value = value.Value,
                }).ToArray(),
            })
            .ToArray();
    }

    /// <summary>
    /// The operationType argument is not read, so every upsert uses the same set-batches call,
    /// which takes its values from the file at uploadPath.
    /// </summary>
    protected override async Task<BulkOperationContainerDto> TransferAsync(short shopId, CrudOperationType operationType, string uploadPath)
    {
        return await this.ClientFactory.GetMetaFieldBulkClient(shopId).SetMetaFieldBatchesAsync(
            uploadPath, CancellationToken.None);
    }

    // Removes, in metafieldsDelete calls of up to 25 each, the metafields whose Sage source value emptied.
    private async Task RemoveEmptiedMetafieldsAsync(IMetaFieldClient metaFieldClient, IReadOnlyList<MetafieldContainer> containers, short shopId)
    {
        // Turns each container's RemovedKeys into identifiers tied to that container's OwnerId and
        // flattens them across all owners, so one chunk can mix owners.
        var identifiers = containers
            .SelectMany(container => container.RemovedKeys.Select(key => new MetaFieldIdentifier(container.OwnerId, key.Namespace, key.Key)))
            .ToArray();

        // With nothing removed, both the API calls and the log line are skipped.
        if (identifiers.Length == 0)
        {
            return;
        }

        // Chunk(25) splits, for example, 60 identifiers into 25, 25 and 10, giving three delete
        // calls in sequence; if one throws, the later chunks and the log are skipped.
        foreach (var chunk in identifiers.Chunk(25))
        {
            await metaFieldClient.DeleteMetaFieldsAsync(chunk, CancellationToken.None);
        }

        this.Logger.LogInformation(
            "Removed {MetafieldCount} {ModelName} metafield(s) in shop {ShopId} because their Sage source value is empty.",
            identifiers.Length,
            this.ModelName,
            shopId);
    }

    // Writes, in further metafieldsSet calls, the catalogued metafields an owner carries over the 25
    // one bulk-file call takes, so every one of them becomes part of the owner's metafield list rather
    // than being dropped by the cap.
    private async Task WriteSurplusMetafieldsAsync(IMetaFieldClient metaFieldClient, IReadOnlyList<MetafieldContainer> containers, short shopId)
    {
        // Only containers with more than 25 values have a surplus; one with exactly 25 fits wholly
        // in the bulk file and is skipped.
        foreach (var container in containers.Where(x => x.Values.Count > 25))
        {
            var surplus = MetafieldBatches.SplitAtLimit(container.Values).Tail.Select(value => new MetaFieldInput(
                value.Namespace,
                value.Key,
                value.Type,
                value.Value)).ToArray();

            this.Logger.LogInformation(
                "{OwnerDescription} has {MetafieldCount} catalogued metafields, more than the {Limit} one call takes; {SurplusCount} of them are written separately in shop {ShopId}.",
                container.OwnerDescription,
                container.Values.Count,
                25,
                surplus.Length,
                shopId);

            // Each set call targets a single owner, so unlike the deletions these chunks never mix
            // owners; a tail of 30 values gives calls of 25 and 5.
            foreach (var chunk in surplus.Chunk(25))
            {
                await metaFieldClient.SetMetaFieldsAsync(container.OwnerId, chunk, CancellationToken.None);
            }
        }
    }
}
