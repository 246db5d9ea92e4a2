using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bundles;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Products;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;

public interface IProductBundleClient : IBaseClient
{
    /// <summary>
    /// productBundleCreate — создать bundle.
    /// </summary>
    Task<ProductBundleCreateContainerDto> CreateBundleAsync(
        ProductBundleCreateInput input,
        CancellationToken cancellationToken);

    /// <summary>
    /// productBundleUpdate — обновить существующий bundle.
    /// </summary>
    Task<ProductBundleUpdateContainerDto> UpdateBundleAsync(
        ProductBundleUpdateInput input,
        CancellationToken cancellationToken);

    /// <summary>
    /// productOperation(id) — статус выполнения асинхронной продукт-операции.
    /// </summary>
    Task<ProductOperationContainerDto> GetProductOperationAsync(string operationId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Опции запрошенных продуктов-компонентов.
    /// </summary>
    /// <param name="productIds">Product GIDs.</param>
    Task<ComponentProductOptionsContainerDto> GetComponentOptionsAsync(
        IReadOnlyCollection<string> productIds,
        CancellationToken cancellationToken);

    /// <summary>
    /// Страница вариантов компонента.
    /// </summary>
    Task<ComponentVariantPageDto> GetComponentVariantPageAsync(
        string productId,
        string? afterCursor,
        CancellationToken cancellationToken);

    /// <summary>
    /// productUpdate — обновление продукта bundle'а.
    /// </summary>
    Task<ProductUpdateContainerDto> UpdateBundleProductAsync(BundleProductUpdate update, CancellationToken cancellationToken = default);
}
