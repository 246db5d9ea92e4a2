namespace VelnoMex.Shopify.Sage100Connect.Model.ObjectCreation.Contracts.ApprovalManagement;

/// <summary>
/// Entry point from change detection for building and checking per-shop transfer objects.
/// </summary>
internal interface IModelDataManager
{
    /// <summary>
    /// Determines which shops are allowed to see a specific object and synchronizes those tranfer
    /// objects.
    /// </summary>
    /// <param name="operation">
    /// The operation which was detected by the Change Detection and whose transfer objects shall
    /// be provided.
    /// </param>
    /// <returns>
    /// A collection of transfer objects which shall be stored in the shop library.
    /// </returns>
    /// <exception cref="InvalidOperationException">
    /// Thrown when no data provider is available or no data provider is able to handle the model.
    /// </exception>
    Task<Core.Sdk.Contracts.Processing.Result.ModelProvisionResult> GetApprovedTranferObjectsAsync(Core.Sdk.Contracts.Processing.Request.IChangeDetectionOperation operation);

    /// <summary>
    /// Checks if the specified transfer object is valid.
    /// </summary>
    /// <remarks>
    /// Before export a specific transfer object is checked if it's valid and therefore if it has
    /// to be transfered to the shop. The validation might for example check if a required main
    /// object still exists.
    /// </remarks>
    /// <param name="modelName">The model name of the transfer object.</param>
    /// <param name="changeDetectionOperation">
    /// The operation of the Change Detection, contains the reference to the Change Detection
    /// containing the primary key values.
    /// </param>
    /// <param name="transferObject">The transfer object that shall be validated.</param>
    /// <returns>
    /// A validation result stating whether the transfer object is valid and shall be exported to
    /// the shop.
    /// </returns>
    /// <exception cref="InvalidOperationException">
    /// Thrown when no data provider is available or no data provider is able to handle the model.
    /// </exception>
    Task<Core.Sdk.Contracts.Processing.Result.ITransferObjectValidationResult> IsTransferObjectValidAsync(string modelName, Core.Sdk.Contracts.Processing.Request.IChangeDetectionOperation changeDetectionOperation, Core.Sdk.Contracts.Processing.Transfer.IShopifyTransferObject transferObject);
}
