/*
 * Lays down the common provision flow, which derived providers customise through overrides.
 * ProvideModelsAsync looks up the view for the model class and reads the TModel row by primary
 * key. It then asks the primary key mapping for the detected operation, lets ResolveOperationType
 * adjust it, and filters the result against SupportedOperationTypes. Finally it wraps the row in
 * one ShopifyTransferObject, whose identifier comes from ResolveShopifyIdentifierAsync. Validation
 * runs separately through IsTransferObjectValidAsync, using an optional FluentValidation
 * validator.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Result;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.Contracts.Processing;
using FluentValidation;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataProvider;

/// <summary>
/// Base of the data providers: reads the model's row from its data view, decides the operation from the
/// primary key mapping (no Shopify id yet: create, else update) and hands the row on as one transfer object.
/// </summary>
public abstract class BaseModelDataProvider<TModel> : IModelDataProvider
    where TModel : ShopifyBaseModel
{
    /// <summary>
    /// Optional; when it is null, every transfer object passes validation.
    /// </summary>
    private readonly IValidator<TModel>? _validator;

    protected BaseModelDataProvider(IViewContext viewContext,
        IValidator<TModel>? validator,
        IViewDataContext viewDataContext,
        IPrimaryKeyManager primaryKeyManager)
    {
        ViewContext = viewContext;
        _validator = validator;
        ViewDataContext = viewDataContext;
        PrimaryKeyManager = primaryKeyManager;
    }

    protected IViewContext ViewContext { get; }

    protected IViewDataContext ViewDataContext { get; }

    protected IPrimaryKeyManager PrimaryKeyManager { get; }

    protected string Name => typeof(TModel).Name;

    /// <summary>
    /// Defaults to every CrudOperationType value. A subclass that narrows the list makes the other
    /// operations end in an empty result.
    /// </summary>
    protected virtual CrudOperationType[] SupportedOperationTypes => Enum.GetValues<CrudOperationType>();

    public abstract short Priority { get; }

    public abstract Task<bool> CanProvideAsync(IChangeDetectionOperation operation, SynchronizedModel model);

    public virtual async Task<ModelProvisionResult> ProvideModelsAsync(IChangeDetectionOperation operation, SynchronizedModel model, short shopId)
    {
        // A missing view throws InvalidOperationException naming the class, while a missing row
        // (below) only yields an empty result.
        var view = await ViewContext.GetViewAsync(model.ClassName)
            ?? throw new InvalidOperationException($"View for model does not exist: '{model.ClassName}'!");

        var modelData = await ViewDataContext.GetDataAsync<TModel>(shopId, view.ViewName, operation.PrimaryKey);

        if (modelData == null)
        {
            return ModelProvisionResult.Empty();
        }

        // The type detected from the key mapping goes through ResolveOperationType, which a
        // subclass may change based on the row's content; CatalogPriceDataProvider turns a row
        // without a price into Delete this way.
        var operationType = ResolveOperationType(modelData,
            await GetOperationTypeAsync(shopId, model.ClassName, operation.PrimaryKey));

        // An operation the provider does not support produces an empty result, so nothing is
        // transferred.
        if (!SupportedOperationTypes.Contains(operationType))
        {
            return ModelProvisionResult.Empty();
        }

        return ModelProvisionResult.Ready([
            new ShopifyTransferObject
            {
                // The identifier is resolved after the operation type so that an override can
                // depend on it; by default it is the row's own Id.
                ShopifyIdentifier = await ResolveShopifyIdentifierAsync(shopId, model.ClassName, operation.PrimaryKey, modelData, operationType),
                OperationType = operationType,
                ErpPrimaryKey = operation.PrimaryKey,
                ModelName = model.ClassName,
                Model = modelData,
                ShopId = shopId
            }
        ]);
    }

    public virtual async Task<ITransferObjectValidationResult> IsTransferObjectValidAsync(string modelName, CrudOperationType operationType, IShopifyTransferObject transferObject)
    {
        // Without a validator, or when the model is not a TModel, the object counts as valid, so a
        // model of another type is never checked here.
        if (_validator == null || transferObject.Model is not TModel model)
        {
            return TransferObjectValidationResult.Success();
        }

        var result = await _validator.ValidateAsync(model);

        if (result.IsValid)
        {
            return TransferObjectValidationResult.Success();
        }

        // Errors are grouped by property. For example, two errors on Title and one on Price give
        // two ValidationMessages, the first carrying both texts.
        return TransferObjectValidationResult.Invalid(result.Errors
            .GroupBy(x => x.PropertyName)
            .Select(x => new ValidationMessage(x.Key, x.Select(e => e.ErrorMessage).ToArray()))
            .ToArray());
    }

    /// <summary>
    /// A model that has no Shopify id mapped yet is created, otherwise updated.
    /// </summary>
    protected async Task<CrudOperationType> GetOperationTypeAsync(short shopId, string modelName, ErpPrimaryKey erpPrimaryKey)
    {
        var shopifyId = await PrimaryKeyManager.GetShopifyIdAsync(shopId, modelName, erpPrimaryKey);

        // A null or whitespace Shopify id means Create; any other value means Update.
        return string.IsNullOrWhiteSpace(shopifyId) ? CrudOperationType.Create : CrudOperationType.Update;
    }

    protected virtual CrudOperationType ResolveOperationType(TModel model, CrudOperationType detectedOperationType)
    {
        return detectedOperationType;
    }

    protected virtual Task<string?> ResolveShopifyIdentifierAsync(short shopId, string modelName, ErpPrimaryKey erpPrimaryKey, TModel model, CrudOperationType operationType)
    {
        // The default takes the Id from the row read from the view, not from the primary key
        // mapping.
        return Task.FromResult<string?>(model.Id);
    }
}
