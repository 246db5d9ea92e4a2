namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Model;

using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;

/// <summary>
/// One row of <c>SC_Config_Shops</c>.
/// </summary>
public class Shop : IShop
{
    public int Mandant { get; set; }
    public short ShopId { get; set; }
}
