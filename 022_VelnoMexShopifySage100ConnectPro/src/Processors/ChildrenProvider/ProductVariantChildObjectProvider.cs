/*
 * Builds ProductVariant key mappings from a Product's variants. Each mapping pairs the Shopify
 * variant id with an ERP key made of the product key plus that variant's AuspraegungId.
 * CreateChildrenAsync queues nothing and reports success, and the mappings are produced in the
 * GetAdditionalKeyMappingsAsync override from the parent mapping and its variant list.
 * AuspraegungIds are fetched from the product context as a SKU-to-id lookup for the product key
 * and shop.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Models.Bulk;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Models.Bulk.Products;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.ChildrenProvider;

/// <summary>
/// Synthesizes one variant-scoped <c>ProductVariant</c> mapping per Product variant,
/// carrying <c>AuspraegungId</c> and the variant's GID.
/// </summary>
public class ProductVariantChildObjectProvider : BaseProductChildObjectProvider
{
    private readonly IProductContext _productContext;

    public ProductVariantChildObjectProvider(
        IViewContext viewContext,
        IProductContext productContext,
        IChangeRequestContext changeRequestContext,
        IConfigurationDataProvider configurationDataProvider,
        IGraphQLClientFactory clientFactory)
        : base(viewContext, changeRequestContext, configurationDataProvider, clientFactory)
    {
        _productContext = productContext;
    }

    public override string ModelName => "ProductVariant";

    /// <summary>
    /// Each read returns a fresh case-insensitive set containing only Product.
    /// </summary>
    public override HashSet<string> ParentModelNames =>
        new(new[] { "Product" }, StringComparer.OrdinalIgnoreCase);

    public override ValueTask<bool> CanProvideChildrenAsync(string parentModelName,
        CrudOperationType operationType, IModelKeyMapping[] modelKeyMappings) =>
        ValueTask.FromResult(
            parentModelName.Equals("Product", StringComparison.OrdinalIgnoreCase));

    public override Task<bool> CreateChildrenAsync(string parentModelName,
        CrudOperationType operationType, IModelKeyMapping[] modelKeyMappings)
    {
        // Nothing is queued here; returning true lets processing continue, while the mappings come
        // from the override below.
        return Task.FromResult(true);
    }

    protected override async Task<IModelKeyMapping[]> GetAdditionalKeyMappingsAsync(
        string parentModelName,
        CrudOperationType operationType,
        IModelKeyMapping modelKeyMapping,
        BaseProductResponse productResponse,
        IReadOnlyList<ProductDefaultVariant> variants)
    {
        // When there are no variants, no mappings are returned and the product context is never
        // queried.
        if (variants.IsNullOrEmpty())
        {
            return Array.Empty<IModelKeyMapping>();
        }

        // Removing AuspraegungId gives the product-level key that is used for the lookup and
        // copied into each per-variant key.
        var productKey = new ErpPrimaryKey(modelKeyMapping.ErpPrimaryKey).Without("AuspraegungId");
        IReadOnlyDictionary<string, int> auspraegungIdsBySku =
            await _productContext.GetVariationIdsBySkuAsync(productKey, modelKeyMapping.ShopId);

        // With an empty lookup and exactly one variant, that variant's id is mapped under the
        // parent's unchanged ERP key. With an empty lookup and two or more variants, the loop
        // below maps nothing.
        if (auspraegungIdsBySku.IsNullOrEmpty() && variants.Count == 1)
        {
            var singleVariant = variants.First();
            return new[]
            {
                CreateModelKeyMapping(operationType, ModelName, modelKeyMapping.ErpPrimaryKey,
                    singleVariant.Id!, modelKeyMapping.ShopId)
            };
        }

        var result = new List<IModelKeyMapping>();
        foreach (var variant in variants)
        {
            // Variants that lack an id or SKU, or whose SKU has no AuspraegungId, are skipped, so
            // the result can be shorter than the variant list. For example, SKUs X and Y with the
            // lookup {Y: 7} give one mapping, keyed with AuspraegungId 7, carrying Y's variant id.
            if (!string.IsNullOrWhiteSpace(variant.Id)
                && !string.IsNullOrWhiteSpace(variant.Sku)
                && auspraegungIdsBySku.TryGetValue(variant.Sku, out var auspraegungId))
            {
                var key = new ErpPrimaryKey(productKey) { ["AuspraegungId"] = auspraegungId };
                result.Add(CreateModelKeyMapping(operationType, ModelName, key, variant.Id!, modelKeyMapping.ShopId));
            }
        }

        return result.ToArray();
    }
}
