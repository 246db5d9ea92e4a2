/*
 * Client contract for product media. Bulk assignment works from an uploaded file path. Per-product
 * calls add one medium from a source with alt text, remove media or change their alt texts by id,
 * list the current media, and set their order.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Media;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;

public interface IProductMediaClient : IBaseClient
{
    Task<BulkOperationContainerDto> AssignMediaToProductsAsync(string fileUploadPath, CancellationToken cancellationToken);
    Task<string[]> RemoveProductMediaAsync(string productId, string[] mediaIds, CancellationToken cancellationToken = default);
    Task<string> AddProductMediumAsync(string productId, string originalSource, string altText, CancellationToken cancellationToken = default);
    Task<string[]> UpdateProductMediaAltTextsAsync(string productId, ProductMediumAltText[] altTexts, CancellationToken cancellationToken = default);
    Task<ProductMediumDto[]> GetProductMediaAsync(string productId, CancellationToken cancellationToken);
    /// <summary>
    /// Takes media ids in the wanted order and reports only success or failure as a flag.
    /// </summary>
    Task<bool> ReorderProductMediaAsync(string productId, string[] mediaIdsInOrder, CancellationToken cancellationToken);
}
