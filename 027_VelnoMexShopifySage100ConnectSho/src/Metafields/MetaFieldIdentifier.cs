/*
 * Immutable key for one metadata field; equality compares OwnerId, Namespace and Key
 * case-sensitively.
 */
namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Metafields
{
    public sealed record MetaFieldIdentifier(string OwnerId, string Namespace, string Key);
}
