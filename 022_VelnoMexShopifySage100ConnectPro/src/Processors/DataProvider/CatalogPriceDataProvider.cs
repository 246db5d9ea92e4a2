/*
 * Handles the CatalogPrice model, matched case-insensitively, with no validator. It reads every
 * row for the key and detects the operation type once for that key. Each row then becomes its own
 * transfer object, and ResolveOperationType adjusts the operation row by row.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Result;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Catalog;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataProvider;

/// <summary>
/// Provides the catalog prices of a variant, one transfer object per catalog price list. A row without a
/// price removes the variant's fixed price from that list; a variant not yet in Shopify holds the prices back.
/// </summary>
internal class CatalogPriceDataProvider(IViewContext viewContext,
    IViewDataContext viewDataContext,
    IPrimaryKeyManager primaryKeyManager)
    : BaseModelDataProvider<CatalogPrice>(viewContext, null, viewDataContext, primaryKeyManager)
{
    private const string CatalogPriceModelName = "CatalogPrice";
    private const string ProductVariantModelName = "ProductVariant";

    public override short Priority => 900;

    public override Task<bool> CanProvideAsync(IChangeDetectionOperation operation, SynchronizedModel model)
    {
        return Task.FromResult(model.ClassName.Equals(CatalogPriceModelName, StringComparison.OrdinalIgnoreCase));
    }

    public override async Task<ModelProvisionResult> ProvideModelsAsync(IChangeDetectionOperation operation, SynchronizedModel model, short shopId)
    {
        // Unlike the base flow, the view is ensured by name here rather than looked up, so no
        // missing-view exception is raised at this point.
        await ViewContext.EnsureViewExistsAsync(CatalogPriceModelName);

        var rows = await ViewDataContext.GetModelsAsync<CatalogPrice>(shopId, operation.PrimaryKey);

        // A key without rows produces an empty result.
        if (rows.Length == 0)
        {
            return ModelProvisionResult.Empty();
        }

        // If any row lacks the variant's Shopify Id, nothing for this key is sent; the result is
        // NotReady and waits on ProductVariant.
        if (rows.Any(x => string.IsNullOrWhiteSpace(x.Id)))
        {
            return ModelProvisionResult.NotReady(ProductVariantModelName);
        }

        // Detected once for the key, this operation type is shared by every row before the per-row
        // adjustment.
        var operationType = await GetOperationTypeAsync(shopId, CatalogPriceModelName, operation.PrimaryKey);

        // The operation can differ between rows of one key; three rows with one Price missing give
        // two Create or Update objects and one Delete.
        return ModelProvisionResult.Ready(rows
            .Select(row => new ShopifyTransferObject
            {
                ShopifyIdentifier = row.Id,
                OperationType = ResolveOperationType(row, operationType),
                ErpPrimaryKey = operation.PrimaryKey,
                ModelName = CatalogPriceModelName,
                Model = row,
                ShopId = shopId
            })
            .ToArray());
    }

    protected override CrudOperationType ResolveOperationType(CatalogPrice model, CrudOperationType detectedOperationType)
    {
        // A null Price forces Delete whatever was detected; a Price of 0 is still a value, so it
        // keeps the detected Create or Update.
        return model.Price.HasValue ? detectedOperationType : CrudOperationType.Delete;
    }
}
