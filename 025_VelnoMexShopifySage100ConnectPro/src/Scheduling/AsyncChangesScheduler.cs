/*
 * Polls for change requests waiting on an asynchronous bulk operation and moves each one to its
 * next processing state. Requests in BulkWaiting are grouped by shop and bulk id, and each group
 * is first saved as BulkPending. The scheduler then asks the data transfer module for the bulk's
 * status. Failed states mark the group as processed with errors, and running ones put it back to
 * BulkWaiting. On completion, the first bulk processor that accepts the group's model and
 * operation handles the results. The state lives on the change request objects and is saved
 * through UpdateChangeRequestsAsync, and any exception for a group sets it to ASYNC_ERROR_RESULT.
 */
using System.Text;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Modules;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Scheduler;
using Microsoft.Extensions.Logging;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.Contracts.Processing;
using System.Threading.Tasks;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Service.Scheduling
{
    internal class AsyncChangesScheduler : ChangeTrackingSchedulerBase
    {
        private readonly IDataTransferModule _dataTransferModule;

        private readonly IChangeDetectionModule _changeDetectionModule;

        /// <summary>
        /// Searched in enumeration order when a bulk completes, and the first processor whose
        /// CanProcessAsync returns true wins.
        /// </summary>
        private readonly IBulkProcessor[] _bulkProcessors;

        public AsyncChangesScheduler(ILogger<AsyncChangesScheduler> logger, IDataTransferModule dataTransferModule, IEnumerable<IBulkProcessor>? bulkProcessors, IChangeDetectionModule changeDetectionModule, SchedulerOptions schedulerOptions) : base(logger, schedulerOptions)
        {
            // A null sequence becomes an empty array, so a completed bulk then fails with "Unable
            // to find processor" instead of a null reference.
            _bulkProcessors = bulkProcessors?.ToArray() ?? [];
            _changeDetectionModule = changeDetectionModule;
            _dataTransferModule = dataTransferModule;
        }

        protected override TimeSpan DefaultWaitDelay => TimeSpan.FromSeconds(20);

        protected override async Task InternalProcessAsync(CancellationToken cancellationToken)
        {
            // Only requests in BulkWaiting are fetched, and the method returns at once on null or
            // empty.
            var changeRequests = await _changeDetectionModule.GetPendingAsyncOperationsAsync(ConnectivityProcessingState.BulkWaiting, cancellationToken);
            if (changeRequests.IsNullOrEmpty())
                return;

            // Group all change requests per shop and bulk id first and only then process the bulks one after another.
            // This keeps the round trips for the entry updates bounded to the number of bulk id groups instead of
            // doing one round trip per change request.
            var bulkOperations = changeRequests.GroupBy(x => new BulkOperationKey(x.ShopId, x.BulkId)).ToDictionary(x => x.Key, x => x.ToArray());
            // Groups run one after another, and the try/catch keeps a failing group from stopping
            // the remaining ones.
            foreach (var (bulkOperation, changeRequestsOfBulk) in bulkOperations)
            {
                try
                {
                    // Saves BulkPending before the status lookup, and ProcessBulkOperationAsync
                    // can overwrite it, for example back to BulkWaiting while the bulk is still
                    // RUNNING.
                    await SetProcessingStateAsync(ConnectivityProcessingState.BulkPending, changeRequestsOfBulk);
                    await ProcessBulkOperationAsync(bulkOperation.BulkId, changeRequestsOfBulk);
                }
                catch(Exception ex)
                {
                    var affected = string.Join(", ", changeRequestsOfBulk.Select(x => x.Guid));
                    var messageBuilder = new StringBuilder();
                    messageBuilder.AppendLine($"Unable to process bulk '{bulkOperation.BulkId}' of shop {bulkOperation.ShopId}!").AppendLine($"Affected '{affected}'!");

                    Logger.LogError(ex, messageBuilder.ToString());

                    // Reached for any exception, such as an unknown status, a missing processor or
                    // mixed model names. If this update throws as well, the exception leaves
                    // InternalProcessAsync.
                    await SetProcessingStateAsync(ConnectivityProcessingState.ASYNC_ERROR_RESULT, changeRequestsOfBulk);
                }
            }
        }

        private async Task SetProcessingStateAsync(ConnectivityProcessingState processingState, ICollection<IConnectivityChangeRequest> changeRequests)
        {
            // Mutates each request in place, then persists the whole collection in a single call.
            changeRequests.ForEach(c => c.ProcessingState = processingState);
            await _changeDetectionModule.UpdateChangeRequestsAsync(changeRequests);
        }
        private async Task<bool> ProcessBulkOperationAsync(string bulkId, IConnectivityChangeRequest[] changeRequests)
        {
            // Single cannot throw here, because the caller groups by ShopId and each group has at
            // least one request.
            var shopId = changeRequests.Select(x => x.ShopId).Distinct().Single();
            var bulkOperationStatus = await _dataTransferModule.GetAsyncPendingOperationStatusAsync(bulkId, shopId);
            // Without a status the group returns to BulkWaiting, so the next poll asks again.
            if (bulkOperationStatus == null)
            {
                Logger.LogError("Unable to get the bulk status for bulk operation: '" + bulkId + "'!");
                await SetProcessingStateAsync(ConnectivityProcessingState.BulkWaiting, changeRequests);
                return false;
            }

            // Compares case-insensitively, so "completed" matches COMPLETED. Any status not listed
            // throws, and the caller then marks the group ASYNC_ERROR_RESULT.
            switch (bulkOperationStatus.Status.ToUpperInvariant())
            {
                case "CANCELED":
                case "CANCELING":
                case "EXPIRED":
                case "FAILED":
                    await ProcessErrorsAsync(changeRequests);
                    return false;
                case "RUNNING":
                case "CREATED":
                    await SetProcessingStateAsync(ConnectivityProcessingState.BulkWaiting, changeRequests);
                    return false;
                case "COMPLETED":
                    await ProcessSucceededBulkAsync(bulkOperationStatus, changeRequests);
                    return true;
                default:
                    throw new InvalidOperationException("Unable to process the result " + bulkOperationStatus.Status);
            }
        }

        private async Task ProcessSucceededBulkAsync(IBulkOperationStatus bulkOperationStatus, IConnectivityChangeRequest[] changeRequests)
        {
            // Each Single requires one distinct value across the bulk's requests. If, for example,
            // two model names are present, it throws, and the caller then sets ASYNC_ERROR_RESULT.
            var crudOperation = changeRequests.Select(x => x.OperationType).Distinct().Single();
            var modelName = changeRequests.Select(x => x.ModelName).Distinct().Single();
            var shopId = changeRequests.Select(x => x.ShopId).Distinct().Single();

            // we choose a processor based on the bulk request characteristics
            var bulkProcessor = await _bulkProcessors.ToAsyncEnumerable()
                .Where(async (x, _) => await x.CanProcessAsync(
                    modelName,
                    crudOperation)).FirstOrDefaultAsync();

            // Raised when no processor accepts the model and operation pair, and the caller then
            // marks the group ASYNC_ERROR_RESULT.
            if(bulkProcessor == null)
                throw new InvalidOperationException($"Unable to find processor for '{modelName}' - '{crudOperation}'!");

            // if processing was successful we are done here and can continue with the next one
            if(await bulkProcessor.ProcessAsync(shopId, modelName, crudOperation, bulkOperationStatus, changeRequests))
                return;

            // Reached only when the chosen processor returns false, which marks every request of
            // the bulk as processed with errors.
            await ProcessErrorsAsync(changeRequests);
        }
        /// <summary>
        /// Used for failed, canceled or expired bulks and for processors that report failure.
        /// </summary>
        private async Task ProcessErrorsAsync(IConnectivityChangeRequest[] changeRequests)
        {
            changeRequests.ForEach(x => x.ProcessingState = ConnectivityProcessingState.OPERATION_IS_PROCESSED_WITH_ERRORS);
            await _changeDetectionModule.UpdateChangeRequestsAsync(changeRequests);
        }
        // Identifies the bulk operation, a change request belongs to.
        private readonly record struct BulkOperationKey(short ShopId, string BulkId);
    }
}
