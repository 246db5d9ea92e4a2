/*
 * Builds one Shopify product payload from the ERP variant rows of a single product. It claims
 * models of class "Product" but reads them through the "ProductVariant" and "ProductSeo" views.
 * The variant rows are loaded by the product key with "AuspraegungId" removed, and the row with
 * VariationId 0 becomes the base variation. SEO data is attached to every row, and the rest are
 * packed as variants into a ProductVariantContainer. It returns Empty, with no payload, when the
 * base row is missing or any row has Stuecklistentyp 2. No validator is passed to the base.
 */
using System.Linq;
using System.Threading.Tasks;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Result;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer.Models;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Product;
using CreateTransferModel = VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer.ShopifyTransferObject;
namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataProvider;

internal class ProductDataProvider : BaseModelDataProvider<Model.Sdk.Erp.Product.ProductVariant>
{
    /// <summary>
    /// This hides the inherited Name and serves only as the view name. Model matching in
    /// CanProvideAsync uses "Product" instead.
    /// </summary>
    private new const string Name = "ProductVariant";
    private readonly IProductContext _productContext;

    public ProductDataProvider(IViewContext viewContext,
        IProductContext productContext,
        IViewDataContext viewDataContext,
        IPrimaryKeyManager primaryKeyManager) : base(viewContext, null, viewDataContext, primaryKeyManager)
    {
        _productContext = productContext;
    }
    
    protected override CrudOperationType[] SupportedOperationTypes =>
    [
        CrudOperationType.Update,
        CrudOperationType.Create,
    ];
    
    public override short Priority => 800;

    public override async Task<bool> CanProvideAsync(IChangeDetectionOperation operation,
        SynchronizedModel model)
    {
        if (!model.ClassName.Equals("Product",
                System.StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        return true;
    }

    public override async Task<ModelProvisionResult> ProvideModelsAsync(IChangeDetectionOperation operation,
        SynchronizedModel model, short shopId)
    {
        var erpKeyForView = operation.PrimaryKey;
        // The full key, which can include AuspraegungId, is used for the SEO lookup. The reduced
        // key fetches all variant rows that share the base product.
        var erpKeyForBaseProduct = operation.PrimaryKey.Without(["AuspraegungId"]);
        
        // Both views are ensured before either one is read.
        await ViewContext.EnsureViewExistsAsync(Name);
        await ViewContext.EnsureViewExistsAsync("ProductSeo");
        
        var productSeo = await ViewDataContext.GetModelAsync<ProductSeo>(shopId, erpKeyForView);
        
        var variationData = await ViewDataContext.GetModelsAsync<Model.Sdk.Erp.Product.ProductVariant>(
            shopId,
            erpKeyForBaseProduct);

        // A missing base row (VariationId 0) means no product can be built. This check also makes
        // the First call in GetProductVariantContainerAsync safe.
        if (variationData == null || !variationData.Any(x => x.VariationId == 0))
        {
            return ModelProvisionResult.Empty();
        }

        // A single row with Stuecklistentyp 2 is enough to skip the whole product.
        if (variationData.Any(x => x.Stuecklistentyp == 2))
        {
            return ModelProvisionResult.Empty();
        }
        
        var productVariantContainer = await GetProductVariantContainerAsync(variationData, productSeo);

        // The base provider picks the operation type from the shop, the class name and the full
        // key. The payload also carries the full key, not the reduced one.
        var op = await GetOperationTypeAsync(shopId, model.ClassName, operation.PrimaryKey);
        var payload = new CreateTransferModel
        {
            OperationType = op,
            ErpPrimaryKey = operation.PrimaryKey,
            ModelName = "Product",
            Model = productVariantContainer,
            ShopId = shopId
        };

        return ModelProvisionResult.Ready([payload]);
    }

    private async Task<ProductVariantContainer> GetProductVariantContainerAsync(
        Model.Sdk.Erp.Product.ProductVariant[] variationData,
        ProductSeo productSeo
        )
    {
        // This changes the loaded row objects in place, so the base row and every variant share
        // the same ProductSeo instance, which may be null.
        foreach (var variant in variationData)
        {
            variant.ProductSeo = productSeo;
        }

        // If several rows have VariationId 0, the first one is the base. The others are dropped,
        // because Variants excludes every row with VariationId 0.
        var baseVariation = variationData.First(x => x.VariationId == 0);

        // Given rows with VariationId 0, 1 and 2, the 0 row supplies the product fields and
        // BaseVariation, and Variants holds rows 1 and 2. A null ProductTitle or Vendor becomes an
        // empty string.
        var r = new ProductVariantContainer
        {
            Id = baseVariation.Id,
            DescriptionHtml = baseVariation.DescriptionHtml,
            Status = baseVariation.Status,
            Title = baseVariation.ProductTitle ?? "",
            Vendor = baseVariation.Vendor ?? "",
            ShopId = baseVariation.ShopId,
            VariationLabel = baseVariation.VariationLabel,
            ProductSeo = baseVariation.ProductSeo,
            BaseVariation = baseVariation,
            Variants = variationData.Where(x => x.VariationId != 0).ToArray()
        };
        
        return r;
    }
}
