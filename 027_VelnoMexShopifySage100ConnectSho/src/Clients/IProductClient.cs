using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.ProductVariations;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;

public interface IProductClient : IBaseClient
{
    /// <summary>
    /// Ставит bulk-операцию по staged upload пути с JSONL-переменными.
    /// </summary>
    Task<BulkOperationContainerDto> UpsertProductAsync(string variablesUploadPath, CancellationToken cancellationToken);

    /// <summary>
    /// Страница вариантов товара.
    /// </summary>
    Task<ProductVariantPageDto> GetVariantPageAsync(
        string productId, string? afterCursor, CancellationToken cancellationToken);
}
