/*
 * Builds the transfer payload for ERP products. It accepts only models whose class name is
 * "Product" and only create and update operations. It loads the product row and its SEO row from
 * their views by shop and primary key. It then wraps them in one ShopifyTransferObject whose
 * operation type is worked out by the base class. A missing view is an error, while a missing
 * product row gives an empty result.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Result;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer.Models;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataProvider;

internal class ProductModelDataProvider : BaseModelDataProvider<Model.Sdk.DataTransfer.Models.Product>
{
    protected override CrudOperationType[] SupportedOperationTypes =>
    [
        CrudOperationType.Create,
        CrudOperationType.Update
    ];

    /// <summary>
    /// Priority 900; how it orders providers is decided by the code that reads Priority.
    /// </summary>
    public override short Priority => 900;

    public ProductModelDataProvider(
        IViewContext viewContext,
        IViewDataContext viewDataContext,
        IPrimaryKeyManager primaryKeyManager) : base(viewContext, null, viewDataContext, primaryKeyManager)
    {
    }

    /// <summary>
    /// Decides on the model's class name alone, ignoring case; the operation is not inspected.
    /// </summary>
    public override Task<bool> CanProvideAsync(IChangeDetectionOperation operation, SynchronizedModel model)
    {
        return Task.FromResult(model.ClassName.Equals("Product", StringComparison.OrdinalIgnoreCase));
    }

    public override async Task<ModelProvisionResult> ProvideModelsAsync(IChangeDetectionOperation operation,
        SynchronizedModel model, short shopId)
    {
        // Both views are resolved before any data is read, so a missing SEO view throws even when
        // no product row exists.
        var view = await ViewContext.GetViewAsync(model.ClassName) ??
                   throw new InvalidOperationException($"View for model does not exist: '{model.ClassName}'!");

        var productSeoView = await ViewContext.GetViewAsync(nameof(ProductSeo)) ??
                             throw new InvalidOperationException(
                                 $"View for model does not exist: '{nameof(ProductSeo)}'!");

        var product = await ViewDataContext.GetDataAsync<Model.Sdk.DataTransfer.Models.Product>(shopId, view.ViewName, operation.PrimaryKey);

        // No product row for this key means there is nothing to send, which is distinct from the
        // exceptions thrown for missing views.
        if (product == null)
        {
            return ModelProvisionResult.Empty();
        }

        // Loads the SEO data with the same shop and primary key and attaches it to the product
        // before it is wrapped.
        product.ProductSeo = await ViewDataContext.GetDataAsync<ProductSeo>(shopId, productSeoView.ViewName, operation.PrimaryKey);

        // The operation type comes from the base helper, queried with the shop, class name and ERP
        // key.
        var transferObject = new ShopifyTransferObject
        {
            OperationType = await GetOperationTypeAsync(shopId, model.ClassName, operation.PrimaryKey),
            ErpPrimaryKey = operation.PrimaryKey,
            ModelName = model.ClassName,
            Model = product,
            ShopId = shopId
        };

        // A found product always gives a ready result holding exactly one transfer object.
        return ModelProvisionResult.Ready([transferObject]);
    }
}
