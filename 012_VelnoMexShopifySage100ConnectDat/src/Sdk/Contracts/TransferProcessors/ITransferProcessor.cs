using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;

namespace VelnoMex.Shopify.Sage100Connect.DataTransfer.Sdk.Contracts.TransferProcessors;

/// <summary>
/// Sends the changed records of one model to the shop; the data transfer module hands a transfer
/// to the first processor whose CanHandleAsync accepts it.
/// </summary>
public interface ITransferProcessor
{
    Task<bool> CanHandleAsync(string modelName, CrudOperationType operationType,
        ConnectivityProcessingState processingState, SortedList<int, IShopifyTransferObject> transferObject);

    Task<ITransferResult> ProcessAsync(short shopId, string modelName, CrudOperationType crudOperationType,
        ConnectivityProcessingState processingState, CrudOperationType operationType,
        SortedList<int, IShopifyTransferObject> transferObjects);
}
