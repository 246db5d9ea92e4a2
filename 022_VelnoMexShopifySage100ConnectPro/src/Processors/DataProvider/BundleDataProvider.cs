/*
 * Handles only the Bundle model, matched case-insensitively, and has no validator. It replaces the
 * base flow: it ensures the bundle view exists and reads every row for the key with the variation
 * column removed. If all components are known in Shopify, it returns one transfer object whose
 * model is a BundleContainer built from those rows.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Result;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Product;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataProvider;

/// <summary>
/// Provides a bundle head with all its component rows as one <see cref="BundleContainer"/>. The bundle waits
/// for its components: a component without a Shopify product holds it back on the product model.
/// </summary>
internal class BundleDataProvider(IViewContext viewContext,
    IViewDataContext viewDataContext,
    IPrimaryKeyManager primaryKeyManager)
    : BaseModelDataProvider<Bundle>(viewContext, null, viewDataContext, primaryKeyManager)
{
    private const string BundleModelName = "Bundle";
    private const string ProductModelName = "Product";
    /// <summary>
    /// This column is removed from the primary key before the component rows are read, so the query
    /// matches on the head article alone.
    /// </summary>
    private const string VariationColumn = "AuspraegungId";

    public override short Priority => 810;

    public override Task<bool> CanProvideAsync(IChangeDetectionOperation operation, SynchronizedModel model)
    {
        return Task.FromResult(model.ClassName.Equals(BundleModelName, StringComparison.OrdinalIgnoreCase));
    }

    public override async Task<ModelProvisionResult> ProvideModelsAsync(IChangeDetectionOperation operation, SynchronizedModel model, short shopId)
    {
        await ViewContext.EnsureViewExistsAsync(BundleModelName);

        // the bundle view lists one row per component of the head article, which has no variations
        var rows = await ViewDataContext.GetModelsAsync<Bundle>(shopId, operation.PrimaryKey.Without(VariationColumn));

        // A key with no component rows produces an empty result.
        if (rows.Length == 0)
        {
            return ModelProvisionResult.Empty();
        }

        if (rows.Any(x => string.IsNullOrWhiteSpace(x.ElementProductId)))
        {
            // If even one component lacks an ElementProductId, the whole bundle is NotReady and
            // waits on Product; a partial bundle is never sent.
            return ModelProvisionResult.NotReady(ProductModelName);
        }

        // The head fields (Artikelnummer, Mandant, Id, Title) are taken from the first row only.
        var first = rows[0];
        // The operation type is looked up with the full primary key, including the variation
        // column, unlike the row query above. SupportedOperationTypes and ResolveOperationType are
        // not applied in this flow.
        var operationType = await GetOperationTypeAsync(shopId, BundleModelName, operation.PrimaryKey);

        return ModelProvisionResult.Ready([
            new ShopifyTransferObject
            {
                // The Shopify identifier of the bundle is the first row's Id.
                ShopifyIdentifier = first.Id,
                OperationType = operationType,
                ErpPrimaryKey = operation.PrimaryKey,
                ModelName = BundleModelName,
                Model = new BundleContainer
                {
                    Artikelnummer = first.Artikelnummer,
                    Mandant = first.Mandant,
                    ShopId = shopId,
                    ShopifyProductId = first.Id,
                    Title = first.Title,
                    Components = rows
                },
                ShopId = shopId
            }
        ]);
    }
}
