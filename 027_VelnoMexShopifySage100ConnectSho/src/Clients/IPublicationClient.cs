using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Publication;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients
{
    /// <summary>
    /// Defines the contract for managing sales-channel publications in the Shopify Admin GraphQL API.
    /// A publication represents an app/channel (e.g. online store, point of sale) through which products can be sold.
    /// </summary>
    public interface IPublicationClient : IBaseClient,
        IDisposable
    {
        /// <summary>
        /// Publishes a single product to the specified sales channel by invoking the
        /// <c>publishablePublish</c> mutation.
        /// </summary>
        /// <param name="productId">Fully-qualified Shopify GID of the product, e.g. <c>gid://shopify/Product/12345</c>.</param>
        /// <param name="publicationId">Fully-qualified Shopify GID of the target publication (sales channel).</param>
        /// <param name="cancellationToken">Token used to cancel the asynchronous operation.</param>
        /// <returns>A <see cref="PublishablePublishDto"/> containing the publication result or any user errors.</returns>
        Task<PublishablePublishDto> PublishAsync(
            string productId,
            string publicationId,
            CancellationToken cancellationToken);

        /// <summary>
        /// Removes a product from the specified sales channel by invoking the
        /// <c>publishableUnpublish</c> mutation.
        /// </summary>
        /// <param name="productId">Fully-qualified Shopify GID of the product, e.g. <c>gid://shopify/Product/12345</c>.</param>
        /// <param name="publicationId">Fully-qualified Shopify GID of the target publication (sales channel).</param>
        /// <param name="cancellationToken">Token used to cancel the asynchronous operation.</param>
        /// <returns>A <see cref="PublishableUnpublishDto"/> containing the unpublication result or any user errors.</returns>
        Task<PublishableUnpublishDto> UnpublishAsync(
            string productId,
            string publicationId,
            CancellationToken cancellationToken);

        /// <summary>
        /// Creates a new publication for a catalog by invoking the
        /// <c>publicationCreate</c> mutation.
        /// </summary>
        /// <param name="catalogId">Fully-qualified Shopify GID of the catalog, e.g. <c>gid://shopify/Catalog/12345</c>.</param>
        /// <param name="cancellationToken">Token used to cancel the asynchronous operation.</param>
        /// <returns>A <see cref="PublicationCreateDto"/> containing the created publication ID or any user errors.</returns>
        Task<PublicationCreateDto> CreateAsync(
            string catalogId,
            CancellationToken cancellationToken);
    }
}
