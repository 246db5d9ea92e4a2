/*
 * Immutable record pairing a market's id and label with a shop id.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model
{
    public sealed record MarketOption(int MarketId, string Label, short ShopId);
}
