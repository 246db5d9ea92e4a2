/*
 * Pairs one connectivity change request with the Shopify transfer objects for it. Both values come
 * from the primary constructor and can only be replaced during initialization.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Service.Model;

internal class ChangeRequestMappings(IConnectivityChangeRequest changeRequest, IShopifyTransferObject[] transferObjects)
{
    public IConnectivityChangeRequest ChangeRequest { get; init; } = changeRequest;

    public IShopifyTransferObject[] TransferObjects { get; init; } = transferObjects;
}
