/*
 * Identifies a shop by its Mandant number and a short shop id.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;

public interface IShop
{
    int Mandant { get; set; }
    short ShopId { get; set; }
}
