using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Result;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;


namespace VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Modules;

/// <summary>
/// Defines a component responsible for constructing shopify objects and ultimately save them.
/// </summary>
public interface IObjectCreationModule
{
    /// <summary>
    /// Setup data that is required. 
    /// </summary>
    Task SetupAsync(CancellationToken cancellationToken);


    /// <summary>
    /// Request the connectivity object for the provided modelname and change value.
    /// </summary>
    Task<ModelProvisionResult> GetConnectivityObjectsAsync(IChangeDetectionOperation operation);

    /// <summary>
    /// Updates the primary key mappings for the supplied connectivity models.
    /// </summary>
    /// <param name="modelKeyMappings">The model keys.</param>
    Task<IEnumerable<IPrimaryKeyUpdateResult>> UpdatePrimaryKeyMappingsAsync(IEnumerable<IModelKeyMapping> modelKeyMappings);

    /// <summary>
    /// Requests the module to provide all pending ERP processing errors.
    /// </summary>
    Task<ICollection<DataTransferError>> GetPendingProcessingErrorsAsync(int limit);

    /// <summary>
    /// Deletes the DataTransferError record with the provided id.
    /// </summary>
    Task<bool> DeleteErrorAsync(Guid dataTransferErrorUId);

    /// <summary>
    /// Saves the supplied error as a DataTransferError record.
    /// </summary>
    /// <param name="shopId">The shop the error belongs to.</param>
    /// <param name="modelName">Name of the model.</param>
    /// <param name="erpPrimaryKey">ERP primary key.</param>
    /// <param name="errorType">The error type.</param>
    /// <param name="operationType">The operation type.</param>
    /// <param name="message">Textual description of the error.</param>
    /// <returns>Whether the error was saved.</returns>
    Task<bool> SaveErrorAsync(short shopId, string modelName, ErpPrimaryKey? erpPrimaryKey, ProcessingErrorType errorType, CrudOperationType operationType, string message);

    /// <summary>
    /// Requests the module to validate the provided shopify change object with the provided modelname and operationtype.
    /// </summary>
    Task<ITransferObjectValidationResult> ValidateAsync(string modelName, IChangeDetectionOperation operationType, IShopifyTransferObject transferObject);

    /// <summary>
    /// Approves the <paramref name="target"/> record "like <paramref name="template"/>".
    /// </summary>
    Task ApproveLikeAsync(string modelName, short shopId, ErpPrimaryKey target, ErpPrimaryKey template);
}
