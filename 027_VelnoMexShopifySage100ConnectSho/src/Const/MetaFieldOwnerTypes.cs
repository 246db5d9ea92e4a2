namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Const
{
    /// <summary>
    /// Constants for Shopify metafield owner types
    /// </summary>
    public static class MetaFieldOwnerTypes
    {
        /// <summary>
        /// Order metafields - used for ERP integration data (customer ID, etc.)
        /// </summary>
        public const string Order = "ORDER";

        /// <summary>
        /// Product metafields - used for ERP product data
        /// </summary>
        public const string Product = "PRODUCT";

        /// <summary>
        /// Product variant metafields - used for variant-specific ERP data
        /// </summary>
        public const string ProductVariant = "PRODUCTVARIANT";

        /// <summary>
        /// Customer metafields - used for ERP customer data
        /// </summary>
        public const string Customer = "CUSTOMER";

        /// <summary>
        /// Company metafields - used for B2B company data
        /// </summary>
        public const string Company = "COMPANY";

        /// <summary>
        /// Shop metafields - used for global shop configuration
        /// </summary>
        public const string Shop = "SHOP";
    }
}
