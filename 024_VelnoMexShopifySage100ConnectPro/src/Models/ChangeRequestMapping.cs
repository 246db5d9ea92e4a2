/*
 * Holds a change request and its resulting transfer object in one immutable record; two mappings
 * are equal when both members are equal.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Models;

public record ChangeRequestMapping(
    IConnectivityChangeRequest ChangeRequest,
    IShopifyTransferObject TransferObject);
