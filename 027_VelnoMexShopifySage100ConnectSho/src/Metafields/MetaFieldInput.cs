/*
 * Immutable metadata field payload without owner id; Type and Value are unchecked strings.
 */
namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Metafields
{
    public sealed record MetaFieldInput(string Namespace, string Key, string Type, string Value);
}
