/*
 * Describes one selectable catalog by label, ShopId and optional MarketId.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;

public sealed record CatalogOption(
    int CatalogId,
    string Label,
    int? MarketId,
    short ShopId
);
