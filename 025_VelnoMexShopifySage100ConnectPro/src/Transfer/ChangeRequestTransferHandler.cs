namespace VelnoMex.Shopify.Sage100Connect.Processing.Service.Transfer;

using System.Collections.Concurrent;
using System.Text;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Result;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Exceptions;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Server;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Transfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Models;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Modules;
using VelnoMex.Shopify.Sage100Connect.Processing.Service.Contracts.Transfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Service.Contracts.Validation;
using VelnoMex.Shopify.Sage100Connect.Processing.Service.Model;
using Microsoft.Extensions.Logging;

/// <summary>
///     Represents the implementation of <see cref="IChangeRequestTransferHandler" />.
/// </summary>
internal class ChangeRequestTransferHandler : IChangeRequestTransferHandler
{
    /// <summary>
    ///     The delay before change-requests are retried when the image store is unreachable.
    /// </summary>
    private static readonly TimeSpan ImageStorePostponeDelay = TimeSpan.FromMinutes(5);
    /// <summary>
    ///     Represents the <see cref="ISqlServerSafeMode" /> component of the <see cref="ChangeRequestTransferHandler" />.
    /// </summary>
    private readonly ISqlServerSafeMode _sqlServerSafeMode;
    /// <summary>
    ///     Represents the <see cref="IDataTransferModule" /> component of the <see cref="ChangeRequestTransferHandler" />.
    /// </summary>
    private readonly IDataTransferModule _dataTransferModule;
    /// <summary>
    ///     Represents the <see cref="IObjectCreationModule" /> component of the <see cref="ChangeRequestTransferHandler" />.
    /// </summary>
    private readonly IObjectCreationModule _objectCreationModule;
    /// <summary>
    ///     Represents the <see cref="IChangeDetectionModule" /> component of the <see cref="ChangeRequestTransferHandler" />.
    /// </summary>
    private readonly IChangeDetectionModule _changeDetectionModule;
    /// <summary>
    ///     Represents the <see cref="IChangeRequestValidator" /> component of the <see cref="ChangeRequestTransferHandler" />.
    /// </summary>
    private readonly IChangeRequestValidator _changeRequestValidator;
    /// <summary>
    ///     Represents the <see cref="IGroupMemberGate" /> component of the <see cref="ChangeRequestTransferHandler" />.
    /// </summary>
    private readonly IGroupMemberGate _groupMemberGate;
    /// <summary>
    ///     Represents the <see cref="IChangeRequestResponseHandler" /> component of the
    ///     <see cref="ChangeRequestTransferHandler" />.
    /// </summary>
    private readonly IChangeRequestResponseHandler _changeRequestResponseHandler;
    /// <summary>
    ///     Represents the <see cref="ILogger" /> component of the <see cref="ChangeRequestTransferHandler" />.
    /// </summary>
    private readonly ILogger<ChangeRequestTransferHandler> _logger;
    
    /// <summary>
    ///     Initializes a new <see cref="ChangeRequestTransferHandler" />.
    /// </summary>
    /// <param name="sqlServerSafeMode">
    ///     Represents the injected <see cref="ISqlServerSafeMode" />.
    /// </param>
    /// <param name="dataTransferModule">
    ///     Represents the injected <see cref="IDataTransferModule" />.
    /// </param>
    /// <param name="objectCreationModule">
    ///     Represents the injected <see cref="IObjectCreationModule" />.
    /// </param>
    /// <param name="changeDetectionModule">
    ///     Represents the injected <see cref="IChangeDetectionModule" />.
    /// </param>
    /// <param name="changeRequestValidator">
    ///     Represents the injected <see cref="IChangeRequestValidator" />.
    /// </param>
    /// <param name="groupMemberGate">
    ///     Represents the injected <see cref="IGroupMemberGate" />.
    /// </param>
    /// <param name="logger">
    ///     Represents the injected <see cref="ILogger" />.
    /// </param>
    /// <param name="changeRequestResponseHandler">
    ///     Represents the injected <see cref="IChangeRequestResponseHandler" />.
    /// </param>
    public ChangeRequestTransferHandler(ISqlServerSafeMode sqlServerSafeMode, IDataTransferModule dataTransferModule, IObjectCreationModule objectCreationModule, IChangeDetectionModule changeDetectionModule, IChangeRequestValidator changeRequestValidator, IGroupMemberGate groupMemberGate, ILogger<ChangeRequestTransferHandler> logger, IChangeRequestResponseHandler changeRequestResponseHandler)
    {
        this._changeRequestResponseHandler = changeRequestResponseHandler;
        this._changeRequestValidator = changeRequestValidator;
        this._groupMemberGate = groupMemberGate;
        this._changeDetectionModule = changeDetectionModule;
        this._objectCreationModule = objectCreationModule;
        this._dataTransferModule = dataTransferModule;
        this._sqlServerSafeMode = sqlServerSafeMode;
        this._logger = logger;
    }
    
    /// <inheritdoc />
    public async Task<bool> SynchronizeChangeRequests_BatchAsync(IEnumerable<IConnectivityChangeRequest> changeRequests, CancellationToken cancellationToken)
    {
        List<IConnectivityChangeRequest> changeRequestList = changeRequests.ToList();
        try
        {
            // Step 0: Keep the ready requests of every group together.
            changeRequestList = await this._groupMemberGate.FilterAsync(changeRequestList);
            if (changeRequestList.Count == 0)
            {
                return true; // A whole group is unready, it waits for the next cycle.
            }
            
            // Step 1: Mark all change-requests as "processing"
            await this.SetChangeRequestStatusAsync(changeRequestList, ConnectivityProcessingState.InProgress);
            
            // Step 2: Preload data per change-request
            ConcurrentDictionary<IConnectivityChangeRequest, ModelProvisionResult> preloadedConnectivityDataObjects = await this.PreloadDataAsync(changeRequestList, cancellationToken);
            
            // Step 3: Remove change-requests that couldn't be processed
            await this.RemoveInvalidChangeRequestsAsync(preloadedConnectivityDataObjects);

            // Step 4: Map remaining connectivity-data with corresponding change-requests
            ChangeRequestMappings[] mappedConnectivityDataObjects = preloadedConnectivityDataObjects.Where(x => x.Value.Status == ModelProvisionStatus.Ready).Select(x => new ChangeRequestMappings(x.Key, x.Value.Objects.ToArray())).ToArray();
            
            // Step 5: Separate and transfer connectivity objects by system and model
            if (!await this.TransferConnectivityObjectsAsync(mappedConnectivityDataObjects))
            {
                return false;
            }
            
            return true;
        }
        catch (Exception e)
        {
            // Step 6: Handle exception and log error message
            this._logger.LogError(e, e.Message);
            return false;
        }
    }
    
    /// <summary>
    ///     Saves a system error for a change-request. It returns true if saving the error was successful.
    /// </summary>
    /// <param name="shopId">
    ///     The shop identifier.
    /// </param>
    /// <param name="modelName">
    ///     The model name where the object was processed.
    /// </param>
    /// <param name="erpPrimaryKey">
    ///     The primary key of the processed object.
    /// </param>
    /// <param name="operationType">
    ///     The operation type of the change-request.
    /// </param>
    /// <param name="message">
    ///     The message describing the error.
    /// </param>
    /// <returns>
    ///     Saving system error was successful.
    /// </returns>
    private async Task<bool> SaveSystemErrorAsync(short shopId, string modelName, ErpPrimaryKey erpPrimaryKey, CrudOperationType operationType, string message)
    {
        if (string.IsNullOrWhiteSpace(modelName) || erpPrimaryKey.IsEmpty)
        {
            this._logger.LogError($"Saving system error failed: ChangeRequest is incomplete (Modelname: '{modelName}', ConnectivityId: '{erpPrimaryKey}')");
            return false;
        }
        return await this._objectCreationModule.SaveErrorAsync(shopId, modelName, erpPrimaryKey, ProcessingErrorType.SystemError, operationType, message);
    }
    
    /// <summary>
    ///     Sets the processing state of given change-requests and updates the database accordingly.
    /// </summary>
    /// <param name="changeRequests">
    ///     The collection of change-requests to process.
    /// </param>
    /// <param name="processingState">
    ///     The processing state.
    /// </param>
    private async Task SetChangeRequestStatusAsync(List<IConnectivityChangeRequest> changeRequests, ConnectivityProcessingState processingState)
    {
        foreach (IConnectivityChangeRequest changeRequest in changeRequests)
        {
            changeRequest.ProcessingState = processingState;
        }
        await this._changeDetectionModule.UpdateChangeRequestsAsync(changeRequests);
    }
    
    /// <summary>
    ///     Preloads the connectivity objects of every change-request. Change-requests that fail the validation get an empty result.
    /// </summary>
    /// <param name="changeRequests">
    ///     The collection of <see cref="IConnectivityChangeRequest" /> to preload.
    /// </param>
    /// <param name="cancellationToken">
    ///     A cancellation token which indicates if the process is cancelled before its designated end.
    /// </param>
    /// <returns>
    ///     A thread-safe dictionary containing change-requests as keys and its preloaded connectivity objects as values.
    /// </returns>
    private async Task<ConcurrentDictionary<IConnectivityChangeRequest, ModelProvisionResult>> PreloadDataAsync(List<IConnectivityChangeRequest> changeRequests, CancellationToken cancellationToken)
    {
        ConcurrentDictionary<IConnectivityChangeRequest, ModelProvisionResult> preloadedConnectivityDataObjects = new ConcurrentDictionary<IConnectivityChangeRequest, ModelProvisionResult>();
        foreach (IConnectivityChangeRequest changeRequest in changeRequests)
        {
            // Step 0: Check cancellation requirement
            cancellationToken.ThrowIfCancellationRequested();
            
            // Step 1: Validate change-request
            if (!await this._changeRequestValidator.ValidateAsync(changeRequest))
            {
                preloadedConnectivityDataObjects.TryAdd(changeRequest, ModelProvisionResult.Empty());
                continue;
            }
            
            // Step 2: Get the connectivity objects of the change-request
            ModelProvisionResult modelProvisionResult = await this._objectCreationModule.GetConnectivityObjectsAsync(changeRequest);
            preloadedConnectivityDataObjects.TryAdd(changeRequest, modelProvisionResult);
        }
        
        return preloadedConnectivityDataObjects;
    }
    
    /// <summary>
    ///     Removes all change-requests that couldn't be preloaded or contain objects which failed the validation.
    /// </summary>
    /// <param name="preloadedConnectivityDataObjects">
    ///     A collection containing change-requests as keys and its preloaded connectivity objects as values.
    /// </param>
    private async Task RemoveInvalidChangeRequestsAsync(ConcurrentDictionary<IConnectivityChangeRequest, ModelProvisionResult> preloadedConnectivityDataObjects)
    {
        // Step 1: Park waiters for their missing parents
        await this.ParkWaitersForMissingParentsAsync(preloadedConnectivityDataObjects);
        
        // Step 2: Get invalid change-requests
        List<IConnectivityChangeRequest> invalidChangeRequests = preloadedConnectivityDataObjects.Where(x => x.Value.Status == ModelProvisionStatus.Empty).Select(x => x.Key).ToList();
        if (invalidChangeRequests.Any())
        {
            // Step 3: Delete invalid change-requests
            await this._changeDetectionModule.DeleteChangeRequestsAsync(invalidChangeRequests);
        }
        
        // Step 4: Validate remaining change-requests
        Dictionary<string, KeyValuePair<IConnectivityChangeRequest, ModelProvisionResult>[]> groupedChangeRequests = preloadedConnectivityDataObjects.Where(x => x.Value.Status == ModelProvisionStatus.Ready)
                                                                                                                                                      .GroupBy(m => m.Key.ModelName)
                                                                                                                                                      .ToDictionary(k => k.Key, v => v.ToArray());
        if (groupedChangeRequests.IsNullOrEmpty())
        {
            return;
        }
        foreach ((string modelName, KeyValuePair<IConnectivityChangeRequest, ModelProvisionResult>[] mappedConnectivityObjects) in groupedChangeRequests)
        {
            foreach ((IConnectivityChangeRequest changeRequest, ModelProvisionResult objects) in mappedConnectivityObjects)
            {
                foreach (IShopifyTransferObject transferObject in objects.Objects)
                {
                    if (!await this.ValidateTransferObjectAsync(modelName, changeRequest, transferObject))
                    {
                        preloadedConnectivityDataObjects.TryRemove(changeRequest, out _);
                    }
                    // Note: Removing all change-requests which contain at least one preloaded object which has been rejected.
                }
            }
        }
    }
    
    /// <summary>
    ///     Parks waiter change-requests for their missing parents. Waiters are change-requests whose preload status is Waiting and that
    ///     name a parent model.
    /// </summary>
    /// <param name="preloadedConnectivityDataObjects">
    ///     A collection containing change-requests as keys and its preloaded connectivity objects as values.
    /// </param>
    private async Task ParkWaitersForMissingParentsAsync(ConcurrentDictionary<IConnectivityChangeRequest, ModelProvisionResult> preloadedConnectivityDataObjects)
    {
        var waitersByParent = preloadedConnectivityDataObjects.Where(x => x.Value.Status == ModelProvisionStatus.NotReady && !string.IsNullOrWhiteSpace(x.Value.ParentModelName)).GroupBy(x => x.Value.ParentModelName);
        
        foreach (var parentGroup in waitersByParent)
        {
            List<Guid> changeRequestGuids = parentGroup.Select(x => x.Key.Guid).ToList();
            await this._changeDetectionModule.ParkWaitersAsync(changeRequestGuids, parentGroup.Key);
        }
    }

    /// <summary>
    ///     Validates whether the action could be successful and if not saves the validation error and deletes the change-request.
    /// </summary>
    /// <param name="modelName">
    ///     The name of the model to process.
    /// </param>
    /// <param name="changeRequest">
    ///     The change-request to process.
    /// </param>
    /// <param name="transferObject">
    ///     The object to validate.
    /// </param>
    /// <returns>
    ///     A boolean value indicating whether the transfer object is valid and can be processed.
    /// </returns>
    private async Task<bool> ValidateTransferObjectAsync(string modelName, IConnectivityChangeRequest changeRequest, IShopifyTransferObject transferObject)
    {
        ITransferObjectValidationResult validationResult = await this._objectCreationModule.ValidateAsync(modelName, changeRequest, transferObject);
        if (validationResult.IsValid)
        {
            return true;
        }
        
        await this._objectCreationModule.SaveErrorAsync(changeRequest.ShopId, modelName, changeRequest.PrimaryKey, ProcessingErrorType.ModelValidation, changeRequest.OperationType, GetValidationMessages(validationResult));
        await this._changeDetectionModule.DeleteChangeRequestsAsync([changeRequest]);
        return false;
    }
    
    /// <summary>
    ///     Gets a concatenated string of validation messages predicted on the provided validation result.
    /// </summary>
    /// <param name="validationResult">
    ///     The validation result to hydrate.
    /// </param>
    /// <returns>
    ///     A concatenated string of validation result messages.
    /// </returns>
    private static string GetValidationMessages(ITransferObjectValidationResult validationResult)
    {
        StringBuilder stringBuilder = new StringBuilder();
        foreach (ValidationMessage validationMessage in validationResult.Messages)
        {
            stringBuilder.AppendLine(validationMessage.Property);
            foreach (string message in validationMessage.Messages)
            {
                stringBuilder.AppendLine($"\t{message}");
            }
        }
        return stringBuilder.ToString();
    }
    
    /// <summary>
    ///     Transfers the received connectivity objects to their destination shops.
    /// </summary>
    /// <param name="connectivityObjects">
    ///     The change-requests including their corresponding connectivity objects to transfer.
    /// </param>
    private async Task<bool> TransferConnectivityObjectsAsync(ChangeRequestMappings[] connectivityObjects)
    {
        var connectivityObjectsByShop = connectivityObjects.GroupBy(x => x.ChangeRequest.ShopId).ToDictionary(k => k.Key, v => v.ToArray());
        
        var result = true;
        foreach ((short shopId, ChangeRequestMappings[] changeRequestMappings) in connectivityObjectsByShop)
        {
            // Step 1: Separate and transfer connectivity objects by model
            Dictionary<string, ChangeRequestMappings[]> connectivityObjectsByModel = changeRequestMappings.GroupBy(x => x.ChangeRequest.ModelName, StringComparer.OrdinalIgnoreCase).ToDictionary(k => k.Key, v => v.ToArray());
            
            foreach ((string modelName, ChangeRequestMappings[] changeRequestByShop) in connectivityObjectsByModel)
            {
                var currentResult = await this.TransferConnectivityObjectsByModelsAsync(shopId, modelName, changeRequestByShop);
                if (!currentResult)
                {
                    result = false;
                }
                
                await this._sqlServerSafeMode.WaitIfCpuUsageOverAsync(70, 100); // Note: Throttle between model inserts
                result &= currentResult;
            }
        }
        return result;
    }
    
    /// <summary>
    ///     Transfers the specified connectivity objects for a model with its connectivity model.
    /// </summary>
    /// <param name="shopId">
    ///     The shop identifier to store the connectivity objects.
    /// </param>
    /// <param name="modelName">
    ///     The name of the model.
    /// </param>
    /// <param name="changeRequestMappings">
    ///     The change-requests including their corresponding connectivity objects to transfer.
    /// </param>
    /// <returns>
    ///     Transferring connectivity objects was successful.
    /// </returns>
    private async Task<bool> TransferConnectivityObjectsByModelsAsync(short shopId, string modelName, ChangeRequestMappings[] changeRequestMappings)
    {
        // Step 1: Separate connectivity objects by operation type
        Dictionary<CrudOperationType, List<ChangeRequestMapping>> connectivityObjects = changeRequestMappings.Where(x => x.TransferObjects.Any())
                                                                                                              .SelectMany(x => x.TransferObjects.Select(t => new ChangeRequestMapping(x.ChangeRequest, t)))
                                                                                                              .ToList()
                                                                                                              .GroupBy(x => x.TransferObject.OperationType)
                                                                                                              .ToDictionary(k => k.Key, v => v.ToList());
        
        var result = true;
        foreach ((CrudOperationType operationType, List<ChangeRequestMapping> mappings) in connectivityObjects)
        {
            // Step 2: Transfer connectivity objects
            if (!await this.PerformTransferAsync(modelName, operationType, mappings, shopId))
            {
                result = false;
            }
        }
        return result;
    }
    
    /// <summary>
    ///     Performs an actual transfer of the connectivity objects by separating, saving and performing defined actions.
    /// </summary>
    /// <param name="modelName">
    ///     The name of the model.
    /// </param>
    /// <param name="operationType">
    ///     The operation type that has been called.
    /// </param>
    /// <param name="mappings">
    ///     The change-requests to apply the action of <paramref name="operationType" /> for.
    /// </param>
    /// <param name="shopId">
    ///     The shop identifier to store or retrieve data from.
    /// </param>
    /// <returns>
    ///     Performing the transfers was successful.
    /// </returns>
    private async Task<bool> PerformTransferAsync(string modelName, CrudOperationType operationType, List<ChangeRequestMapping> mappings, short shopId)
    {
        // Step 1: Sort the change-requests deterministically, so that the input order matches the deterministic object order
        IConnectivityChangeRequest[] changeRequests = mappings.Select(x => x.ChangeRequest).OrderBy(x => x.PrimaryKey.ToString(), StringComparer.OrdinalIgnoreCase).ToArray();
        
        // Step 2: Defer bulk - if entity transfers are already queued in waiting
        if (await this._changeDetectionModule.GetWaitingBulkOperationsCountAsync(shopId) >= 5)
        {
            TransferResult.BulkPostponedTransferResult transferResult = TransferResult.BulkPostponed();
            await this._changeRequestResponseHandler.ProcessTransferResultAsync(operationType, modelName, changeRequests, transferResult);
            return true;
        }
        
        // Step 3: Perform the actual transfer of connectivity objects to the destination gate in its deterministic order
        Dictionary<int, IShopifyTransferObject> orderedConnectivityObjects = mappings.OrderBy(x => x.ChangeRequest.PrimaryKey.ToString(), StringComparer.OrdinalIgnoreCase).Select((x, i) => new KeyValuePair<int, IShopifyTransferObject>(i, x.TransferObject)).ToDictionary(k => k.Key, v => v.Value);
        
        try
        {
            SortedList<int, IShopifyTransferObject> sortedList = new SortedList<int, IShopifyTransferObject>(orderedConnectivityObjects);
            ITransferResult transferResult = await this._dataTransferModule.TransferConnectivityObjectsAsync(shopId, modelName, operationType, ConnectivityProcessingState.Waiting, sortedList);
            return await this._changeRequestResponseHandler.ProcessTransferResultAsync(operationType, modelName, changeRequests, transferResult);
        }
        catch (ShopifyThrottleException exception)
        {
            // Note: A throttle is not saved as an error. The change-requests are retried after the Retry-After delay.
            await this.PostponeThrottledAsync(changeRequests, modelName, operationType, exception);
            return true;
        }
        catch (ImageStoreUnavailableException exception)
        {
            // Note: An unreachable image store is not saved as an error. The change-requests are postponed.
            this._logger.LogWarning(exception, "({ModelName} - {OperationType}) image store '{Source}' unreachable, postponing {Count} change request(s) by {DelayInSeconds}s.", modelName, operationType, exception.SourceName, changeRequests.Length, ImageStorePostponeDelay.TotalSeconds);
            await this.PostponeAsync(changeRequests, ImageStorePostponeDelay);
            return true;
        }
        catch (Exception e)
        {
            // Note: Unable to post/put/delete with Shopify
            this._logger.LogError(e, $"({modelName} - {operationType}) Unable to transfer change requests");
            await this._changeRequestResponseHandler.RescheduleFailedAsync(changeRequests, ProcessingErrorType.SystemError, e.Message);
            return true;
        }
    }

    /// <summary>
    ///     Shopify throttled the shop so the transfer is paused and the change-requests are retried after the Retry-After delay.
    /// </summary>
    /// <param name="changeRequests">
    ///     The change-requests of the gate to retry.
    /// </param>
    /// <param name="modelName">
    ///     The name of the model.
    /// </param>
    /// <param name="operationType">
    ///     The operation type that has been called.
    /// </param>
    /// <param name="throttle">
    ///     The throttle information. Holds the Retry-After delay Shopify sent.
    /// </param>
    private async Task PostponeThrottledAsync(IConnectivityChangeRequest[] changeRequests, string modelName, CrudOperationType operationType, ShopifyThrottleException throttle)
    {
        TimeSpan retryAfter = throttle.RetryAfter ?? TimeSpan.FromMinutes(1);
        
        this._logger.LogWarning("({ModelName} - {OperationType}) throttled by Shopify, postponing {Count} change request(s) by {DelayInSeconds}s.", modelName, operationType, changeRequests.Length, retryAfter.TotalSeconds);
        await this.PostponeAsync(changeRequests, retryAfter);
    }
    
    /// <summary>
    ///     Puts the change-requests back to <c>New</c> and moves their due time by the delay.
    /// </summary>
    /// <param name="changeRequests">
    ///     The change-requests of the gate to postpone.
    /// </param>
    /// <param name="delay">
    ///     The delay before the change-requests are retried.
    /// </param>
    private async Task PostponeAsync(IConnectivityChangeRequest[] changeRequests, TimeSpan delay)
    {
        DateTime dueTime = DateTime.Now + delay;
        changeRequests.ForEach(x =>
        {
            x.ProcessingState = ConnectivityProcessingState.New;
            x.NextAttemptAt = dueTime;
        });
        await this._changeDetectionModule.UpdateChangeRequestsAsync(changeRequests);
    }
    
    /// <summary>
    ///     Indicates whether the result carries a system processing error.
    /// </summary>
    /// <param name="transferResult">
    ///     The transfer result to check.
    /// </param>
    /// <returns>
    ///     <see langword="true" /> on processing errors, otherwise <see langword="false" />.
    /// </returns>
    private static bool HasProcessingError(ITransferResult transferResult)
    {
        return transferResult is TransferResult.ErrorTransferResult { IsOk: false, ErrorType: ProcessingErrorType.SystemError };
    }
    
    /// <summary>
    ///     Gets a value indicating whether current connectivity object is a root model.
    /// </summary>
    /// <param name="connectivityObjects">
    ///     The currently processed object.
    /// </param>
    /// <returns>
    ///     A boolean value indicating whether current object is a root model.
    /// </returns>
    private static bool IsRootModel(KeyValuePair<bool, List<IShopifyTransferObject>> connectivityObjects)
    {
        return connectivityObjects.Key;
    }
    
    /// <summary>
    ///     Gets a value indicating whether a change-request has a primary key mapping in one of its saved model key mappings.
    /// </summary>
    /// <param name="transferResult">
    ///     The transfer result.
    /// </param>
    /// <param name="connectivityObject">
    ///     The transfer object.
    /// </param>
    private static bool HasPrimaryKeyMappingAfterSave(ITransferResult transferResult, IShopifyTransferObject connectivityObject)
    {
        if (transferResult is not TransferResult.SuccessTransferResult successTransferResult)
        {
            return false;
        }
        
        switch (connectivityObject.OperationType)
        {
            case CrudOperationType.Create:
            case CrudOperationType.Update:
                if (successTransferResult.ModelKeyMappings.IsNullOrEmpty() || !successTransferResult.ModelKeyMappings.ToList().Exists(x => x.ErpPrimaryKey.Equals(connectivityObject.ErpPrimaryKey)))
                {
                    return false;
                }
                break;
        }
        
        return true;
    }
}
