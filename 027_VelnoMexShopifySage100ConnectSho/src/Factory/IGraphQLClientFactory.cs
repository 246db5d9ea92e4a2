using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory
{
    /// <summary>
    /// Factory contract for retrieving service clients tailored to a particular shop context.
    /// </summary>
    public interface IGraphQLClientFactory : IDisposable
    {
        // Core clients
        /// <summary>
        /// Returns the location client configured for the specified shop.
        /// </summary>
        /// <param name="shopId">Internal shop identifier.</param>
        /// <returns>The configured location client.</returns>
        ILocationClient GetLocationClient(short shopId);

        /// <summary>
        /// Returns the order client configured for the specified shop.
        /// </summary>
        /// <param name="shopId">Internal shop identifier.</param>
        /// <returns>The configured order client.</returns>
        IOrderClient GetOrderClient(short shopId);

        /// <summary>
        /// Returns the catalog client configured for the specified shop.
        /// </summary>
        /// <param name="shopId">Internal shop identifier.</param>
        /// <returns>The configured catalog client.</returns>
        ICatalogClient GetCatalogClient(short shopId);

        /// <summary>
        /// Returns the market/catalog write client configured for the specified shop.
        /// </summary>
        /// <param name="shopId">Internal shop identifier.</param>
        IMarketWriteClient GetMarketWriteClient(short shopId);

        /// <summary>
        /// Returns the catalog write client configured for the specified shop.
        /// </summary>
        /// <param name="shopId">Internal shop identifier.</param>
        ICatalogWriteClient GetCatalogWriteClient(short shopId);

        /// <summary>
        /// Returns the price-list client configured for the specified shop.
        /// </summary>
        /// <param name="shopId">Internal shop identifier.</param>
        /// <returns>The configured price-list client.</returns>
        IPriceListClient GetPriceListClient(short shopId);

        /// <summary>
        /// Returns the publication client configured for the specified shop.
        /// </summary>
        /// <param name="shopId">Internal shop identifier.</param>
        /// <returns>The configured publication client.</returns>
        IPublicationClient GetPublicationClient(short shopId);

        /// <summary>
        /// Returns the metafield client configured for the specified shop.
        /// </summary>
        /// <param name="shopId">Internal shop identifier.</param>
        IMetaFieldClient GetMetaFieldClient(short shopId);

        /// <summary>
        /// Returns the file-upload client configured for the specified shop.
        /// </summary>
        /// <param name="shopId">Internal shop identifier.</param>
        IFileUploadClient GetFileUploadClient(short shopId);

        /// <summary>Returns the product client configured for the specified shop.</summary>
        IProductClient GetProductClient(short shopId);

        /// <summary>Returns the inventory-item/inventory-level client configured for the specified shop.</summary>
        IInventoryClient GetInventoryClient(short shopId);

        /// <summary>Returns the product-media client (attach images to a product by CDN URL).</summary>
        IProductMediaClient GetProductMediaClient(short shopId);

        /// <summary>Returns the image-file client (remove a product image).</summary>
        IImageFileClient GetImageFileClient(short shopId);

        /// <summary>Returns the product-variant client (bulk product/variant updates).</summary>
        IProductVariantClient GetProductVariantClient(short shopId);
        /// <summary>Returns the product-bundle client for the specified shop.</summary>
        IProductBundleClient GetProductBundleClient(short shopId);

        /// <summary>Returns the metaobject-bulk client for the specified shop.</summary>
        IMetaObjectBulkClient GetMetaObjectBulkClient(short shopId);

        /// <summary>Returns the bulk metafield client for the specified shop.</summary>
        IMetaFieldBulkClient GetMetaFieldBulkClient(short shopId);

        /// <summary>Returns the bulk operation client for the specified shop.</summary>
        IBulkOperationClient GetBulkOperationClient(short shopId);
    }
}
