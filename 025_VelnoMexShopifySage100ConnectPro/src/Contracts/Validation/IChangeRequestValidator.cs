/*
 * Declares three internal contracts for change requests: an asynchronous pass-or-fail check on one
 * request, a gate that filters a list of requests, and an asynchronous pass-or-fail check on a
 * data transfer error.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Service.Contracts.Validation
{
    internal interface IChangeRequestValidator
    {
        Task<bool> ValidateAsync(IConnectivityChangeRequest changeRequest);
    }

    internal interface IGroupMemberGate
    {
        Task<List<IConnectivityChangeRequest>> FilterAsync(List<IConnectivityChangeRequest> changeRequests);
    }

    internal interface IDataTransferErrorValidator
    {
        Task<bool> ValidateAsync(DataTransferError dataTransferError);
    }
}
