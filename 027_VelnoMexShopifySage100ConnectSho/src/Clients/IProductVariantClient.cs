using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients
{
    /// <summary>
    /// Defines the contract for retrieving product-variant information from the Shopify Admin GraphQL API.
    /// Product variants represent the individual sellable SKUs of a product — they carry pricing, weight,
    /// and barcode data and are the target objects for inventory mutations.
    /// </summary>
    public interface IProductVariantClient : IBaseClient,
        IDisposable
    {
        /// <summary>
        /// Launches an asynchronous bulk update for all product variants using the supplied JSONL file.
        /// Each line in the file must describe a <c>productVariantUpdate</c> mutation.
        /// </summary>
        /// <param name="fileUploadPath">Remote S3 staging URL for the JSONL file produced by the file-upload step.</param>
        /// <param name="cancellationToken">Token used to cancel the asynchronous operation.</param>
        /// <returns>A <see cref="BulkOperationContainerDto"/> tracking the initiated bulk operation.</returns>
        Task<BulkOperationContainerDto> ProductVariantsBulkUpdateAsync(
            string fileUploadPath,
            CancellationToken cancellationToken);
    }
}
