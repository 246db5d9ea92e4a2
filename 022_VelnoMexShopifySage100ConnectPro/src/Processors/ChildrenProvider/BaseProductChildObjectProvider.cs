/*
 * Derives extra key mappings from product bulk-operation responses for providers whose parent is a
 * product. For each incoming mapping whose bulk response data is a BaseProductResponse, it gathers
 * the product's full variant list. When the bulk payload holds only the first variant page, it
 * follows GraphQL page cursors through the shop's product client. It then passes the mapping, the
 * response and the variants to the derived GetAdditionalKeyMappingsAsync. The mappings returned
 * for all inputs are concatenated into one array.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.ProductVariations;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Models.Bulk;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Models.Bulk.Products;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.Contracts.Processing;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.ChildrenProvider
{
    public abstract class BaseProductChildObjectProvider(
        IViewContext viewContext,
        IChangeRequestContext changeRequestContext,
        IConfigurationDataProvider configurationDataProvider,
        IGraphQLClientFactory clientFactory
    ) : BaseChildObjectProvider(viewContext, changeRequestContext, configurationDataProvider)
    {
        private readonly IGraphQLClientFactory _clientFactory = clientFactory;
        /// <summary>
        /// Derived hook that turns one product response and its complete variants into new
        /// mappings; returning null or an empty array adds nothing.
        /// </summary>
        protected abstract Task<IModelKeyMapping[]?> GetAdditionalKeyMappingsAsync(string parentModelName,
            CrudOperationType operationType, IModelKeyMapping modelKeyMapping, BaseProductResponse productResponse, IReadOnlyList<ProductDefaultVariant> variants);

        public override async Task<IModelKeyMapping[]?> ProvideAdditionalModelKeyMappingsAsync(
            string parentModelName, CrudOperationType operationType, IModelKeyMapping[] modelKeyMappings)
        {
            var result = new List<IModelKeyMapping>();

            foreach (var modelKeyMapping in modelKeyMappings)
            {
                // Mappings without a bulk response, or whose data is not a product response, are
                // skipped without error.
                if (modelKeyMapping.BulkOperationResponse is not IBulkOperationResponse bulkResponse) continue;

                var rawData = bulkResponse.GetData();
                if (rawData is not BaseProductResponse productResponse) continue;

                var allVariants = await ResolveAllVariantsAsync(modelKeyMapping.ShopId, productResponse);

                var keyMappings = await GetAdditionalKeyMappingsAsync(parentModelName, operationType, modelKeyMapping, productResponse, allVariants);
                if (!keyMappings.IsNullOrEmpty()) result.AddRange(keyMappings!);
            }

            // Returns an empty array rather than null when nothing was produced.
            return [.. result];
        }

        /// <summary>
        /// Returns the bulk payload's variants, extended with every later page fetched from the
        /// shop given by shopId.
        /// </summary>
        private async Task<IReadOnlyList<ProductDefaultVariant>> ResolveAllVariantsAsync(short shopId, BaseProductResponse productResponse)
        {
            var productDto = productResponse.Product?.Product;
            var variants = productDto?.Variants?.Nodes ?? [];
            var pageInfo = productDto?.Variants?.PageInfo;

            // With no further page, or no product id to query, the first page is returned as is; a
            // missing product gives an empty list.
            if (pageInfo is not { HasNextPage: true } || string.IsNullOrWhiteSpace(productDto?.Id))
                return variants;

            // Copies the first page so that later pages are appended after it in order.
            var allVariants = new List<ProductDefaultVariant>(variants);

            var client = _clientFactory.GetProductClient(shopId);

            var cursor = pageInfo.EndCursor;
            while (true)
            {
                // CancellationToken.None means this paging loop cannot be cancelled from here.
                var variantPage = await client.GetVariantPageAsync(productDto.Id, cursor, CancellationToken.None);
                var nodes = variantPage.Product?.Variants;
                // A response without variant nodes ends paging and keeps what has been gathered so
                // far.
                if (nodes?.Nodes == null) break;

                // An InventoryItem is built only when the node carries an inventory item id;
                // otherwise it stays null.
                allVariants.AddRange(nodes.Nodes.Select(node => new ProductDefaultVariant(
                    node.Id,
                    node.InventoryItem?.Id == null ? null : new Models.Bulk.Products.InventoryItem(node.InventoryItem.Id),
                    node.Sku)));

                // Cursor trace: page 1 ends at cursor A, the fetch with A ends at B with more
                // pages, and the fetch with B reports no next page, so three pages are kept. A
                // blank cursor also stops the loop.
                if (nodes.PageInfo is not { HasNextPage: true } || string.IsNullOrWhiteSpace(nodes.PageInfo.EndCursor))
                    break;

                cursor = nodes.PageInfo.EndCursor;
            }

            return allVariants;
        }
    }
}
