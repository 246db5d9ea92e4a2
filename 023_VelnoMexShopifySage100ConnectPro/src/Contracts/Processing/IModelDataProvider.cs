/*
 * Declares a model processor that, for one change detection operation and synchronized model,
 * reports whether it can provide data, produces a ModelProvisionResult for a given shop, and
 * validates a Shopify transfer object by model name and CRUD operation.
 */
using System.Threading.Tasks;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Result;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.Contracts.Processing;

public interface IModelDataProvider : IModelProcessor
{
    #region Methods

    Task<bool> CanProvideAsync(IChangeDetectionOperation operation, SynchronizedModel model);

    /// <summary>
    /// Unlike CanProvideAsync, this call also takes the shop id, so provision is scoped to one
    /// shop.
    /// </summary>
    Task<ModelProvisionResult> ProvideModelsAsync(IChangeDetectionOperation operation, SynchronizedModel model, short shopId);

    Task<ITransferObjectValidationResult> IsTransferObjectValidAsync(string modelName, CrudOperationType operationType, IShopifyTransferObject transferObject);
    #endregion
}
