/*
 * Common base for transfer processors: it holds the logger, JSON-lines parser, bulk file client
 * and GraphQL client factory, and leaves both the decision whether a batch can be handled and its
 * processing to subclasses. The dependencies are read-only properties set once in the constructor,
 * so subclasses share them and this base keeps no other state.
 */
namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataTransfer;

using VelnoMex.Shopify.Sage100Connect.DataTransfer.Sdk.Contracts.TransferProcessors;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Parser;
using Microsoft.Extensions.Logging;

internal abstract class BaseTransferProcessor : ITransferProcessor
{
    protected BaseTransferProcessor(
        ILogger logger,
        JsonLParser jsonLParser,
        IBulkFileClient bulkFileClient,
        IGraphQLClientFactory clientFactory)
    {
        this.BulkFileClient = bulkFileClient;
        this.ClientFactory = clientFactory;
        this.JsonLParser = jsonLParser;
        this.Logger = logger;
    }

    protected ILogger Logger { get; }

    protected JsonLParser JsonLParser { get; }

    protected IBulkFileClient BulkFileClient { get; }

    /// <summary>
    /// Subclasses get per-shop clients from this factory, as the metafield processor does for its
    /// direct and bulk metafield clients.
    /// </summary>
    protected IGraphQLClientFactory ClientFactory { get; }

    public abstract Task<bool> CanHandleAsync(
        string modelName,
        CrudOperationType operationType,
        ConnectivityProcessingState processingState,
        SortedList<int, IShopifyTransferObject> transferObject);

    /// <summary>
    /// Takes both crudOperationType and operationType, and which of them an implementation reads is
    /// left to the subclass.
    /// </summary>
    public abstract Task<ITransferResult> ProcessAsync(
        short shopId,
        string modelName,
        CrudOperationType crudOperationType,
        ConnectivityProcessingState processingState,
        CrudOperationType operationType,
        SortedList<int, IShopifyTransferObject> transferObjects);
}
