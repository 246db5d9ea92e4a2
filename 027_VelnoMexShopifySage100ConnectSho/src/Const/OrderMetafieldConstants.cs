namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Const
{
    /// <summary>
    /// Constants related to order metafields used to track ERP sync status
    /// </summary>
    public static class OrderMetafieldConstants
    {
        /// <summary>
        /// Namespace used for ERP-related order metafields
        /// </summary>
        public const string Namespace = "sage";

        /// <summary>
        /// Metafield key for customer number in ERP
        /// </summary>
        public const string CustomerNumberKey = "customer_number";

        /// <summary>
        /// Metafield key for document number in ERP (order number for imported orders)
        /// </summary>
        public const string DocumentNumberKey = "document_number";

        /// <summary>
        /// Metafield type for single-line text fields
        /// </summary>
        public const string TextFieldType = "single_line_text_field";
    }
}
