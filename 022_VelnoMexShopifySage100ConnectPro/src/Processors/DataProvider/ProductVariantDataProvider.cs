/*
 * Turns one ProductVariant change request into at most one transfer object of ProductVariantUpdate
 * data. It reads the row through the view named by the model's class, fetches the operation type
 * and checks the discount rate before deciding the result. The result is Empty for no data, an
 * unsupported operation, no price, or a base row without a Shopify id. Any other row without an id
 * gives NotReady("Product"), and every remaining row is Ready with its variant id.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Result;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Product;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataProvider;

internal class ProductVariantDataProvider(IViewContext viewContext,
    IViewDataContext viewDataContext,
    IPrimaryKeyManager primaryKeyManager,
    ILogger<ProductVariantDataProvider> logger)
    : BaseModelDataProvider<ProductVariantUpdate>(viewContext, null, viewDataContext, primaryKeyManager)
{
    private readonly ILogger<ProductVariantDataProvider> _logger = logger;

    /// <summary>
    /// Any other operation type returned by GetOperationTypeAsync ends in Empty, after the data has
    /// already been read.
    /// </summary>
    protected override CrudOperationType[] SupportedOperationTypes => [CrudOperationType.Update, CrudOperationType.Create];

    public override short Priority => 900;

    public override Task<bool> CanProvideAsync(IChangeDetectionOperation operation, SynchronizedModel model)
    {
        return Task.FromResult(model.ClassName.Equals("ProductVariant", StringComparison.OrdinalIgnoreCase));
    }

    public override async Task<ModelProvisionResult> ProvideModelsAsync(IChangeDetectionOperation operation, SynchronizedModel model, short shopId)
    {
        // A missing view throws, whereas missing data only yields Empty.
        IView? view = await ViewContext.GetViewAsync(model.ClassName);

        if (view == null)
        {
            throw new InvalidOperationException($"View for model does not exist: '{model.ClassName}'!");
        }

        ProductVariantUpdate? modelData = await ViewDataContext.GetDataAsync<ProductVariantUpdate>(shopId, view.ViewName, operation.PrimaryKey);

        if (modelData == null)
        {
            return ModelProvisionResult.Empty();
        }

        CrudOperationType operationType = await GetOperationTypeAsync(shopId, model.ClassName, operation.PrimaryKey);

        if (!SupportedOperationTypes.Contains(operationType))
        {
            return ModelProvisionResult.Empty();
        }

        // Called for every row that has data and a supported operation, before the price and id
        // checks decide whether the row is sent.
        DiscountRateGuard.EnsurePlausible(modelData.DiscountRate, "ProductVariant", operation.PrimaryKey);

        // Price is checked before the id, so a row without a price is skipped with a warning even
        // when it has a Shopify variant id.
        if (!modelData.Price.HasValue)
        {
            return WithoutPrice(operation, shopId);
        }

        if (string.IsNullOrWhiteSpace(modelData.Id))
        {
            return WithoutVariantId(operation, modelData, shopId);
        }

        return ModelProvisionResult.Ready([
            new ShopifyTransferObject
            {
                // ShopifyIdentifier is the Id read from the view, not one taken from the primary
                // key manager.
                ErpPrimaryKey = operation.PrimaryKey,
                ShopifyIdentifier = modelData.Id,
                OperationType = operationType,
                ModelName = "ProductVariant",
                Model = modelData,
                ShopId = shopId
            }
        ]);
    }

    /// <summary>
    /// Logged as a warning, and the result is Empty, unlike the NotReady that WithoutVariantId
    /// returns for non-base rows.
    /// </summary>
    private ModelProvisionResult WithoutPrice(IChangeDetectionOperation operation, short shopId)
    {
        _logger.LogWarning("ProductVariant {PrimaryKey} (shop {ShopId}) has no price in the configured price list and is not transferred. Maintain the price in Sage, or check the price list configured under SC_Config_PriceCalculationMapping.PriceListeID for this Mandant.",
            operation.PrimaryKey, shopId);
        return ModelProvisionResult.Empty();
    }

    private ModelProvisionResult WithoutVariantId(IChangeDetectionOperation operation, ProductVariantUpdate modelData, short shopId)
    {
        // Only a row that is not a variant base row waits, as NotReady naming "Product". A base
        // row falls through to a debug message and Empty.
        if (!modelData.IsVariantBaseRow)
        {
            return ModelProvisionResult.NotReady("Product");
        }

        _logger.LogDebug("ProductVariant {PrimaryKey} (shop {ShopId}) is the base row of a variant article and has no Shopify variant - skipped. Its Auspraegungen carry the change through their own change requests.", operation.PrimaryKey, shopId);
        return ModelProvisionResult.Empty();
    }
}
