/*
 * A metafield definition to create; Description, Pin and the two access levels are optional.
 */
namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Metafields
{
    public class MetaFieldDefinitionInput
    {
        public string OwnerType { get; set; } = string.Empty;
        public string Namespace { get; set; } = string.Empty;
        public string Key { get; set; } = string.Empty;
        public string Type { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string? Description { get; set; }
        public string? StorefrontAccess { get; set; }
        public string? CustomerAccountAccess { get; set; }
        public bool Pin { get; set; }
    }
}
