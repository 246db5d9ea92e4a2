namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Const
{
    /// <summary>
    /// Constants for Shopify metafield access levels
    /// </summary>
    public static class MetaFieldAccessLevels
    {
        /// <summary>
        /// No access - metafield not visible or accessible
        /// </summary>
        public const string None = "NONE";

        /// <summary>
        /// Public read-only access - accessible via Storefront API with public token
        /// </summary>
        public const string PublicRead = "PUBLIC_READ";

        /// <summary>
        /// Read access - accessible via Admin API only
        /// </summary>
        public const string Read = "READ";
    }
}
