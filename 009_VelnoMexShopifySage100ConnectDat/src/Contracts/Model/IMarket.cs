/*
 * Settable fields of a market within a Mandant and shop, holding an int id next to a separate
 * string Shopify id and a pushed configuration hash.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;

public interface IMarket
{
    int MarketId { get; set; }
    int Mandant { get; set; }
    short ShopId { get; set; }
    string MarketKey { get; set; }
    string Name { get; set; }
    string Handle { get; set; }
    string CountryCodes { get; set; }
    bool Enabled { get; set; }
    string Origin { get; set; }
    string ShopifyMarketId { get; set; }
    string PushedConfigHash { get; set; }
}
