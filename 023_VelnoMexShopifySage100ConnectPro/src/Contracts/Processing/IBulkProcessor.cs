using System.Threading.Tasks;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.Contracts.Processing;

public interface IBulkProcessor
{
    #region Methods

    /// <summary>
    /// Can Process the specific model names and crud operations asynchronously.
    /// </summary>
    /// <param name="modelName"></param>
    /// <param name="crudOperationType"></param>
    /// <returns></returns>
    ValueTask<bool> CanProcessAsync(string modelName, CrudOperationType crudOperationType);

    /// <summary>
    /// Attempts to process a batch of connectivity change requests for a specific shop, model,
    /// and CRUD operation type asynchronously.
    /// </summary>
    /// <param name="shopId">The unique identifier of the shop associated with the change requests.</param>
    /// <param name="modelName">The name of the model that the change requests pertain to.</param>
    /// <param name="crudOperationType">The type of CRUD operation to perform (Create, Read, Update, Delete).</param>
    /// <param name="bulkOperationStatus">The status of the bulk operation being processed.</param>
    /// <param name="changeRequests">An array of connectivity change requests to be processed.</param>
    /// <returns>
    /// A task representing the asynchronous operation. The task result is a boolean value
    /// indicating whether the processing was successful (true) or not (false).
    /// </returns>
    Task<bool> ProcessAsync(short shopId, string modelName, CrudOperationType crudOperationType, IBulkOperationStatus bulkOperationStatus, IConnectivityChangeRequest[] changeRequests);

    #endregion
}
