using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Transfer;

/// <summary>
/// The change request response handler is used by the Shopify change detection agent to interact with the change detection processing pipeline.
/// </summary>
public interface IChangeRequestResponseHandler
{
    /// <summary>
    /// Reacts on a change transfer response. A successfully transferred object should be marked as successfully transferred else the object is removed from the processing pipeline immediately.
    /// </summary>
    Task<bool> ProcessTransferResultAsync(
        CrudOperationType operationType,
        string modelName,
        IConnectivityChangeRequest[] changeRequests,
        ITransferResult transferResult);

    /// <summary>
    /// Hands failed requests back to the connector for a retry in a later pipeline cycle.
    /// </summary>
    Task RescheduleFailedAsync(IConnectivityChangeRequest[] changeRequests, ProcessingErrorType errorType, string message);
}
