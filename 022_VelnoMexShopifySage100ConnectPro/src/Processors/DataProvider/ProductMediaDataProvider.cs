using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Result;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer.Models;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataProvider;

public class ProductMediaDataProvider(IViewContext viewContext,
    IViewDataContext viewDataContext,
    IPrimaryKeyManager primaryKeyManager)
    : BaseModelDataProvider<ProductMedia>(viewContext, null, viewDataContext, primaryKeyManager)
{
    /// <summary>
    /// Pure decision logic, extracted so it can be unit-tested without faking out the view context:
    /// an unassigned media row becomes Delete-Media, and a Create for a row that already has a
    /// Shopify media id becomes an Update. Otherwise the detected operation is kept.
    /// </summary>
    internal static CrudOperationType ResolveOperation(DateTime? unassignedAt, string mediaId, CrudOperationType detectedOperationType)
    {
        if (unassignedAt.HasValue)
        {
            return CrudOperationType.DeleteMedia;
        }

        if (detectedOperationType == CrudOperationType.Create && !string.IsNullOrWhiteSpace(mediaId))
        {
            return CrudOperationType.Update;
        }

        return detectedOperationType;
    }

    protected override CrudOperationType ResolveOperationType(ProductMedia model, CrudOperationType detectedOperationType)
    {
        return ResolveOperation(model.UnassignedAt, model.MediaId, detectedOperationType);
    }

    /// <summary>
    /// Pure identifier resolution: everything except a Delete-Media resolves to the view's id (<c>viewId</c>),
    /// while a Delete-Media falls back to the primary-key-manager-mapped Shopify-Id and yields null when that
    /// mapping is missing.
    /// </summary>
    internal static string? ResolveIdentifier(CrudOperationType operationType, string? mappedShopifyId, string viewId)
    {
        if (operationType != CrudOperationType.DeleteMedia)
        {
            return viewId;
        }

        return string.IsNullOrWhiteSpace(mappedShopifyId) ? null : mappedShopifyId;
    }

    protected override async Task<string?> ResolveShopifyIdentifierAsync(short shopId, string modelName, ErpPrimaryKey erpPrimaryKey, ProductMedia model, CrudOperationType operationType)
    {
        if (operationType != CrudOperationType.DeleteMedia)
        {
            return ResolveIdentifier(operationType, null, model.Id);
        }

        string? mappedId = await PrimaryKeyManager.GetShopifyIdAsync(shopId, modelName, erpPrimaryKey);

        return ResolveIdentifier(operationType, mappedId, model.Id);
    }

    public override short Priority => 900;

    public override Task<bool> CanProvideAsync(IChangeDetectionOperation operation, SynchronizedModel model)
    {
        return Task.FromResult(model.ClassName.Equals("ProductMedia", StringComparison.OrdinalIgnoreCase));
    }

    public override async Task<ModelProvisionResult> ProvideModelsAsync(IChangeDetectionOperation operation, SynchronizedModel model, short shopId)
    {
        // Media is a per-product association, never a matrix-wide one, so the request is anchored on the
        // base row (AuspraegungId = 0).
        var productKey = new ErpPrimaryKey(operation.PrimaryKey);

        if (!productKey.TryAdd("AuspraegungId", 0))
        {
            productKey["AuspraegungId"] = 0;
        }

        var productOperation = new ModifiedChangeDetectionOperation(productKey)
        {
            OperationType = operation.OperationType,
            ModelName = operation.ModelName
        };

        return await base.ProvideModelsAsync(productOperation, model, shopId);
    }
}
