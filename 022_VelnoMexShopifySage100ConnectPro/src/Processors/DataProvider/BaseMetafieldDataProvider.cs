/*
 * Turns change-detection operations into metafield transfer objects for one model. A provider
 * takes a synchronized model whose class name matches ModelName, makes sure its view exists, and
 * loads the rows for the owner key. It assembles those rows into a single MetafieldContainer using
 * the owner model's mappings. When any row still lacks an owner id, the result is NotReady, naming
 * OwnerModelName. Validation later rejects containers that carry rejection reasons. Subclasses
 * supply both names and may override BuildOwnerKey and WithoutOwnerId.
 */
namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataProvider;

using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Result;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Erp;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Metafield;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Metafield;
using System.Linq;

/// <summary>
/// The mapping context is Lazy, so it is only resolved when a provision gets past the empty and
/// missing-owner checks.
/// </summary>
abstract internal class BaseMetafieldDataProvider<TRow>(
    IViewContext viewContext,
    IViewDataContext viewDataContext,
    IPrimaryKeyManager primaryKeyManager,
    Lazy<IMetafieldMappingContext> metafieldMappingContext)
    : BaseModelDataProvider<TRow>(viewContext, null, viewDataContext, primaryKeyManager)
    where TRow : ShopifyBaseModel, IErpEntity, IMetafieldRow
{
    protected abstract string ModelName { get; }

    protected abstract string OwnerModelName { get; }

    protected override CrudOperationType[] SupportedOperationTypes =>
        [CrudOperationType.Update, CrudOperationType.Delete];

    /// <summary>
    /// The comparison ignores case, so a class name that differs from ModelName only in letter case
    /// still matches.
    /// </summary>
    public override Task<bool> CanProvideAsync(
        IChangeDetectionOperation operation,
        VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.SynchronizedModel model)
        => Task.FromResult(model.ClassName.Equals(ModelName, StringComparison.OrdinalIgnoreCase));

    public override async Task<ModelProvisionResult> ProvideModelsAsync(
        IChangeDetectionOperation operation,
        VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.SynchronizedModel model,
        short shopId)
    {
        // The view must exist before GetModelsAsync reads rows from it.
        await ViewContext.EnsureViewExistsAsync(ModelName);

        // By default the operation's own key is used; subclasses can map it to the owner's key.
        var ownerKey = BuildOwnerKey(operation.PrimaryKey);
        var rows = await ViewDataContext.GetModelsAsync<TRow>(shopId, ownerKey);

        // With no rows, Empty is returned and nothing is transferred.
        if (rows is null || rows.Length == 0)
        {
            return ModelProvisionResult.Empty();
        }

        // A single row without an OwnerId defers the whole batch, so no partial container is ever
        // sent.
        if (rows.Any(row => string.IsNullOrWhiteSpace(row.OwnerId)))
        {
            return WithoutOwnerId(operation, rows, shopId);
        }

        // Mappings are looked up by OwnerModelName, not ModelName.
        var mappings = await metafieldMappingContext.Value.GetMappingsAsync(OwnerModelName);
        var container = MetafieldAssembler.Assemble(rows, mappings);
        // An owner whose rows assemble to zero values yields a Delete instead of an Update with an
        // empty set.
        var operationType = container.Values.Count == 0
            ? CrudOperationType.Delete
            : CrudOperationType.Update;

        return ModelProvisionResult.Ready([
            new ShopifyTransferObject
            {
                OperationType = operationType,
                ErpPrimaryKey = operation.PrimaryKey,
                ShopifyIdentifier = container.OwnerId,
                ModelName = ModelName,
                Model = container,
                ShopId = shopId
            }
        ]);
    }

    protected virtual ErpPrimaryKey BuildOwnerKey(ErpPrimaryKey requestKey)
        => requestKey;

    /// <summary>
    /// The default ignores the rows and the shop and only reports the owner model as not ready.
    /// </summary>
    protected virtual ModelProvisionResult WithoutOwnerId(
        IChangeDetectionOperation operation,
        IReadOnlyList<TRow> rows,
        short shopId)
        => ModelProvisionResult.NotReady(OwnerModelName);

    public override Task<ITransferObjectValidationResult> IsTransferObjectValidAsync(
        string modelName,
        CrudOperationType operationType,
        IShopifyTransferObject transferObject)
    {
        // Models that are not a MetafieldContainer always pass; containers pass only with zero
        // rejection reasons.
        if (transferObject.Model is not MetafieldContainer container || container.RejectionReasons.Count == 0)
        {
            return Task.FromResult<ITransferObjectValidationResult>(TransferObjectValidationResult.Success());
        }

        // All reasons go into one message, titled with ModelName and the owner description.
        return Task.FromResult<ITransferObjectValidationResult>(
            TransferObjectValidationResult.Invalid([
                new VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model.ValidationMessage(
                    $"{ModelName} {container.OwnerDescription}",
                    [.. container.RejectionReasons])
            ]));
    }
}
