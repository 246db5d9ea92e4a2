/*
 * Immutable tag-filter value; two gates are equal when both Tag and ReplacesOtherFilters match.
 */
namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Search
{
    public sealed record OrderReleaseGate(string Tag, bool ReplacesOtherFilters);
}
