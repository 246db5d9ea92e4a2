/*
 * ERP entity tied to a shop, with an optional shop-side ID.
 */
namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Erp;

public interface IErpEntity
{
    short ShopId { get; }
    string? ShopifyId { get; }
}
