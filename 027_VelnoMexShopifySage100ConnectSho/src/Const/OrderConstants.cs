namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Const
{
    /// <summary>
    /// Constants related to Shopify orders
    /// </summary>
    public static class OrderConstants
    {
        /// <summary>
        /// Tag applied to orders that have been imported to ERP
        /// </summary>
        public const string ImportedOrderTag = "ERP-Imported";

        /// <summary>
        /// Maximum number of orders to fetch
        /// </summary>
        public const int OrderCountLimit = 2000;
    }
}
