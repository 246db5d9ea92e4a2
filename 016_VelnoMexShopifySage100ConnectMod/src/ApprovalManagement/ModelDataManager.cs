/*
 * Finds the shops an ERP object is approved for and collects the transfer objects for those shops,
 * or validates one transfer object. Both public methods read the model from configuration and then
 * use one data provider: the one with the lowest Priority whose CanProvideAsync accepts the
 * operation and model. GetApprovedTranferObjectsAsync calls that provider once for each approved
 * shop and merges the outcomes into one result. The fields are set only in the constructor.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;

namespace VelnoMex.Shopify.Sage100Connect.Model.ObjectCreation.ApprovalManagement;

internal class ModelDataManager : Contracts.ApprovalManagement.IModelDataManager
{
    private readonly Contracts.ApprovalManagement.IApprovalSource _approvalSource;

    private readonly Data.Context.Sdk.Contracts.Configuration.IConfigurationDataProvider _configurationDataProvider;
    private readonly Processing.Models.Sdk.Contracts.Processing.IModelDataProvider[] _modelDataProviders;

    public ModelDataManager(
            Contracts.ApprovalManagement.IApprovalSource approvalSource,
            IEnumerable<Processing.Models.Sdk.Contracts.Processing.IModelDataProvider> modelDataProviders,
            Data.Context.Sdk.Contracts.Configuration.IConfigurationDataProvider configurationDataProvider)
    {
        // A null provider sequence becomes an empty array here, so the constructor does not fail;
        // the check before provider selection then throws instead.
        _modelDataProviders = modelDataProviders?.ToArray() ?? [];
        _configurationDataProvider = configurationDataProvider;
        _approvalSource = approvalSource;
    }

    public async Task<Core.Sdk.Contracts.Processing.Result.ModelProvisionResult> GetApprovedTranferObjectsAsync(Core.Sdk.Contracts.Processing.Request.IChangeDetectionOperation operation)
    {
        var model = _configurationDataProvider.GetModel(operation.ModelName);

        // Without a configured model there is nothing to provide, so an empty result is returned
        // instead of an exception.
        if (model == null)
            return Core.Sdk.Contracts.Processing.Result.ModelProvisionResult.Empty();

        // The external related root model takes precedence, and the plain root model is used only
        // when that lookup returns null.
        var rootModel = _configurationDataProvider.GetExternalRelatedRootModel(operation.ModelName) ?? _configurationDataProvider.GetRootModel(operation.ModelName);

        if (rootModel == null)
            return Core.Sdk.Contracts.Processing.Result.ModelProvisionResult.Empty();

        // Approval is looked up by the root model's class name, not by the changed model itself,
        // together with the operation's primary key.
        var approvedShops = await _approvalSource.GetApprovedShopIdsAsync(rootModel.ClassName, operation.PrimaryKey);
        
        // Returning here, before the provider check, means a missing provider only throws when at
        // least one shop is approved.
        if (approvedShops.IsNullOrEmpty())
            return Core.Sdk.Contracts.Processing.Result.ModelProvisionResult.Empty();
        
        if (_modelDataProviders.IsNullOrEmpty())
            throw new InvalidOperationException("No data providers available");

        // Providers are ordered by ascending Priority, so if providers with Priority 5 and 1 both
        // accept, the one with 1 is chosen.
        var dataProvider = await _modelDataProviders.ToAsyncEnumerable().OrderBy(provider => provider.Priority).Where(async (a, _) => await a.CanProvideAsync(operation, model)).FirstOrDefaultAsync();

        if (dataProvider == null)
            throw new InvalidOperationException($"No data provider found for model '{model.ClassName}'!");

        var transferObjects = new List<Core.Sdk.Contracts.Processing.Transfer.IShopifyTransferObject>();

        // Holds the parent model name reported by the first NotReady provision.
        string? waitingForParent = null;

        foreach (var shopId in approvedShops)
        {
            // The same provider serves every shop, because it was chosen without regard to shop
            // id.
            var provision = await dataProvider.ProvideModelsAsync(operation, model, shopId);

            switch (provision.Status)
            {
                case Core.Sdk.Contracts.Processing.Result.ModelProvisionStatus.Empty:
                    {
                        continue;
                    }

                case Core.Sdk.Contracts.Processing.Result.ModelProvisionStatus.NotReady:
                    {
                        // ??= keeps the first parent name, and later NotReady shops do not replace
                        // it.
                        waitingForParent ??= provision.ParentModelName;
                        break;
                    }

                case Core.Sdk.Contracts.Processing.Result.ModelProvisionStatus.Ready:
                    {
                        transferObjects.AddRange(provision.Objects);
                        break;
                    }
            }
        }

        // Any NotReady provision with a parent name makes the whole result NotReady and drops the
        // objects from Ready shops. For example, shop 1 Ready and shop 2 NotReady with parent "X"
        // give NotReady("X"). When every shop is Empty, FromObjects receives an empty list.
        return waitingForParent != null ? Core.Sdk.Contracts.Processing.Result.ModelProvisionResult.NotReady(waitingForParent) : Core.Sdk.Contracts.Processing.Result.ModelProvisionResult.FromObjects(transferObjects);
    }

    public async Task<Core.Sdk.Contracts.Processing.Result.ITransferObjectValidationResult> IsTransferObjectValidAsync(string modelName, Core.Sdk.Contracts.Processing.Request.IChangeDetectionOperation changeDetectionOperation, Core.Sdk.Contracts.Processing.Transfer.IShopifyTransferObject transferObject)
    {
        var model = _configurationDataProvider.GetModel(modelName);

        // When no model exists this transfer object will never be exported, therefore there is nothing to validate
        if (model == null)
            return Model.Sdk.DataTransfer.TransferObjectValidationResult.Success();

        var dataProvider = await _modelDataProviders.ToAsyncEnumerable().OrderBy(provider => provider.Priority).Where(async (a, _) => await a.CanProvideAsync(changeDetectionOperation, model)).FirstOrDefaultAsync();

        // An empty provider array also ends here, because there is no separate empty check in this
        // method.
        if (dataProvider == null)
            throw new InvalidOperationException($"No data provider found for model '{model.ClassName}'!");

        // Only the operation type is forwarded, not the whole change detection operation.
        return await dataProvider.IsTransferObjectValidAsync(modelName, changeDetectionOperation.OperationType, transferObject);
    }
}
