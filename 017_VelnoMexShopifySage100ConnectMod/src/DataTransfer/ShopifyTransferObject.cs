/*
 * Immutable envelope carrying one model to transfer, typed as object, with its model name,
 * operation type, shop and ERP key.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;

public class ShopifyTransferObject : IShopifyTransferObject
{
    public string? ShopifyIdentifier { get; init; }
    public required string ModelName { get; init; }
    public required CrudOperationType OperationType { get; init; }
    /// <summary>
    /// ShopId is not required, so it is 0 when omitted, and ShopifyIdentifier is null.
    /// </summary>
    public short ShopId { get; init; }
    public required object Model { get; init; }
    public required ErpPrimaryKey ErpPrimaryKey { get; init; }
}
