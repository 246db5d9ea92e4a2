/*
 * Each run takes the change requests that are waiting on an asynchronous Shopify product operation
 * and groups them by operation id. It moves each group to a pending state and looks up the
 * operation. Depending on the operation's status, it puts the group back to wait, marks it as
 * failed, or completes it. Completing a group updates the bundle product's fields and reports
 * Bundle, ProductVariant and InventoryItem key mappings as a successful transfer. Progress is kept
 * only in each request's ProcessingState, which is written back through the change detection
 * module. A failure in one group is caught and logged, and the remaining groups are still
 * processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Product;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bundles;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Base;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.General;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Products;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Transfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Modules;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Scheduler;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Service.Scheduling;

/// <summary>
/// Polls pending Shopify product bundle operations and completes the related Bundle change requests.
/// </summary>
internal class BundleOperationChangesScheduler : ChangeTrackingSchedulerBase
{
    /// <summary>
    /// These model names are used both to read the Bundle view and to label the key mappings that
    /// are reported back.
    /// </summary>
    private const string BundleModelName = "Bundle";
    private const string ProductVariantModelName = "ProductVariant";
    private const string InventoryItemModelName = "InventoryItem";
    /// <summary>
    /// The status constants must stay upper case, because the operation status is upper-cased with
    /// ToUpperInvariant before it is compared, which makes the match case-insensitive.
    /// </summary>
    private const string CompleteStatus = "COMPLETE";
    private const string CreatedStatus = "CREATED";
    private const string OperationRunningStatus = "ACTIVE";

    private readonly IChangeDetectionModule _changeDetectionModule;
    private readonly IDataTransferModule _dataTransferModule;
    private readonly IChangeRequestResponseHandler _changeRequestResponseHandler;
    private readonly IViewContext _viewContext;
    private readonly IViewDataContext _viewDataContext;
    /// <summary>
    /// The configuration is resolved only when a bundle product update is built, which happens only
    /// on the COMPLETE path.
    /// </summary>
    private readonly Lazy<INoUpdateFieldConfiguration> _noUpdateFieldConfiguration;

    /// <summary>
    /// Initializes the scheduler.
    /// </summary>
    /// <param name="logger">The logger instance.</param>
    /// <param name="changeDetectionModule">The change detection module instance.</param>
    /// <param name="dataTransferModule">The data transfer module instance.</param>
    /// <param name="changeRequestResponseHandler">The change request response handler instance.</param>
    /// <param name="viewContext">The view context instance.</param>
    /// <param name="viewDataContext">The view data context instance.</param>
    /// <param name="noUpdateFieldConfiguration">The no-update field configuration instance.</param>
    /// <param name="schedulerOptions">The scheduler options instance.</param>
    public BundleOperationChangesScheduler(
        ILogger<BundleOperationChangesScheduler> logger,
        IChangeDetectionModule changeDetectionModule,
        IDataTransferModule dataTransferModule,
        IChangeRequestResponseHandler changeRequestResponseHandler,
        IViewContext viewContext,
        IViewDataContext viewDataContext,
        Lazy<INoUpdateFieldConfiguration> noUpdateFieldConfiguration,
        SchedulerOptions schedulerOptions
    ) : base(logger, schedulerOptions)
    {
        _changeRequestResponseHandler = changeRequestResponseHandler;
        _noUpdateFieldConfiguration = noUpdateFieldConfiguration;
        _changeDetectionModule = changeDetectionModule;
        _dataTransferModule = dataTransferModule;
        _viewDataContext = viewDataContext;
        _viewContext = viewContext;
    }

    /// <inheritdoc />
    protected override TimeSpan DefaultWaitDelay { get; } = TimeSpan.FromSeconds(20);

    /// <inheritdoc />
    protected override async Task InternalProcessAsync(CancellationToken cancellationToken)
    {
        // Only requests in the ProductOperationWaiting state are fetched, so requests handled by
        // an earlier run are not picked up again until they are set back to that state.
        var changeRequests = await _changeDetectionModule.GetPendingAsyncOperationsAsync(
            ConnectivityProcessingState.ProductOperationWaiting,
            cancellationToken
        );
        if (changeRequests.IsNullOrEmpty())
        {
            return;
        }

        // BulkId holds the Shopify operation id. For example, requests with bulk ids A, A and B
        // form two groups: A with two requests and B with one.
        var operationsById = changeRequests
            .GroupBy(x => x.BulkId)
            .ToDictionary(k => k.Key, v => v.ToArray());

        foreach (var (operationId, changeRequestsOfOperationSum) in operationsById)
        {
            try
            {
                // The group leaves the Waiting state before the remote lookup. If anything then
                // throws, the catch below can still move the whole group to ProcessingError.
                await SetProcessingStateAsync(ConnectivityProcessingState.ProductOperationPending, changeRequestsOfOperationSum);
                await ProcessOperationAsync(operationId, changeRequestsOfOperationSum);
            }
            catch (Exception ex)
            {
                // Every request Guid in the group is logged so that the failed requests can be
                // traced. The loop then goes on with the next operation.
                var affected = string.Join(", ", changeRequestsOfOperationSum.Select(x => x.Guid));
                var sb = new System.Text.StringBuilder();
                sb.AppendLine($"Unable to process product operation '{operationId}'!")
                    .AppendLine($"Affected '{affected}'!");
                Logger.LogError(ex, sb.ToString());
                await SetProcessingStateAsync(ConnectivityProcessingState.ProcessingError, changeRequestsOfOperationSum);
            }
        }
    }

    private async Task ProcessOperationAsync(string operationId, IConnectivityChangeRequest[] changeRequests)
    {
        // All requests of one operation must belong to one shop. Single throws if they do not, and
        // that exception sends the group to ProcessingError.
        var shopId = changeRequests.Select(x => x.ShopId).Distinct().Single();
        var operation = await _dataTransferModule.GetProductOperationAsync(operationId, shopId);
        // A missing operation or status gives a null status. That matches no case below, so the
        // default branch marks the group as ShopifyMutationError.
        var status = operation?.Status?.ToUpperInvariant();

        switch (status)
        {
            case CompleteStatus:
            {
                // User errors take precedence over the COMPLETE status, and the group fails
                // without touching the product.
                if (operation?.UserErrors is { Length: > 0 })
                {
                    Logger.LogError($"Product operation '{operationId}' completed with errors: {FormatUserErrors(operation)}");
                    await SetProcessingStateAsync(ConnectivityProcessingState.ShopifyMutationError, changeRequests);
                    return;
                }

                var product = operation?.Product;
                // A product id is required because every key mapping is built on it.
                if (string.IsNullOrWhiteSpace(product?.Id))
                {
                    Logger.LogError($"Product operation '{operationId}' completed without a product id.");
                    await SetProcessingStateAsync(ConnectivityProcessingState.ShopifyMutationError, changeRequests);
                    return;
                }

                await CompleteAsync(shopId, product, changeRequests);
                return;
            }
            case CreatedStatus:
            case OperationRunningStatus:
                // Operations that have not finished go back to Waiting, so a later run queries
                // them again.
                await SetProcessingStateAsync(ConnectivityProcessingState.ProductOperationWaiting, changeRequests);
                return;
            default:
                Logger.LogError($"Unexpected status '{status}' for product operation '{operationId}'.");
                await SetProcessingStateAsync(ConnectivityProcessingState.ShopifyMutationError, changeRequests);
                return;
        }
    }

    private async Task CompleteAsync(
        short shopId,
        ProductReferenceDto product,
        IConnectivityChangeRequest[] changeRequests
    )
    {
        // All requests of one operation must share a single operation type. A mix makes Single
        // throw, which leads to ProcessingError.
        var operationType = changeRequests
            .Select(x => x.OperationType)
            .Distinct()
            .Single();
        var productId = product.Id;
        // The field update runs before the mappings are reported. Its user errors are only logged
        // and do not stop the success result below.
        await UpdateProductFieldsAsync(shopId, productId, changeRequests, operationType);
        var modelKeyMappings = BuildBundleKeyMappings(shopId, product, changeRequests.Select(x => x.PrimaryKey), operationType);
        await _changeRequestResponseHandler.ProcessTransferResultAsync(
            operationType,
            BundleModelName,
            changeRequests,
            TransferResult.Success(modelKeyMappings.ToArray())
        );
    }

    private async Task UpdateProductFieldsAsync(
        short shopId,
        string productId,
        IConnectivityChangeRequest[] changeRequests,
        CrudOperationType operationType
    )
    {
        // The bundle may be null if the view has no matching row. It is passed to the factory
        // unchanged.
        var bundle = await GetHeadArticleAsync(shopId, changeRequests);
        var bundleProductUpdate = BundleProductUpdateFactory.Create(productId, bundle, operationType, _noUpdateFieldConfiguration.Value);
        // When nothing differs, the Shopify update call is skipped entirely.
        if (!bundleProductUpdate.HasChanges)
        {
            return;
        }

        var updateResult = await _dataTransferModule.UpdateBundleProductAsync(bundleProductUpdate, shopId);
        // Errors are only logged here. The caller still reports the transfer as a success.
        if (updateResult is not null && updateResult.UserErrors?.Length > 0)
        {
            Logger.LogError(
                $"Failed to update the product fields of bundle product '{productId}': {string.Join("; ", updateResult.UserErrors.Select(x => x.Message))}"
            );
        }
    }

    private async Task<Bundle?> GetHeadArticleAsync(short shopId, IConnectivityChangeRequest[] changeRequests)
    {
        // The head key is taken from the first request only, with the AuspraegungId part removed.
        // This assumes every request in the group shares the same head article.
        var headKey = changeRequests.First()
            .PrimaryKey
            .Without("AuspraegungId");

        // The Bundle view must exist before it can be queried.
        await _viewContext.EnsureViewExistsAsync(BundleModelName);

        var headArticles = await _viewDataContext.GetModelsAsync<Bundle>(shopId, headKey);
        // Only the first matching head article is used. The result is null when the query returns
        // nothing.
        return headArticles?.FirstOrDefault();
    }

    /// <summary>
    /// One Bundle mapping is built per ERP key, plus ProductVariant and InventoryItem mappings when
    /// those ids exist. For example, two ERP keys and a product whose first variant has an
    /// inventory item give six mappings, three per key.
    /// </summary>
    internal static List<IModelKeyMapping> BuildBundleKeyMappings(
        short shopId,
        ProductReferenceDto product,
        IEnumerable<ErpPrimaryKey> erpPrimaryKeys,
        CrudOperationType operationType
    )
    {
        var productId = product.Id;
        // Only the first variant node is considered, so a bundle product is expected to map to a
        // single variant.
        var variantId = product.Variants?.Nodes?.FirstOrDefault()?.Id;
        var inventoryItemId = product.Variants?.Nodes?.FirstOrDefault()?.InventoryItem?.Id;
        var mappings = new List<IModelKeyMapping>();

        foreach (var erpPrimaryKey in erpPrimaryKeys)
        {
            mappings.Add(
                new ModelKeyMapping
                {
                    ShopifyPrimaryKey = new ShopifyPrimaryKey(shopId, productId),
                    ErpPrimaryKey = erpPrimaryKey,
                    ModelName = BundleModelName,
                    OperationType = operationType
                }
            );

            // Mappings are added only for ids that are actually present, so a product without
            // variants yields just the Bundle mapping per key.
            if (!string.IsNullOrWhiteSpace(variantId))
            {
                mappings.Add(
                    new ModelKeyMapping
                    {
                        ShopifyPrimaryKey = new ShopifyPrimaryKey(shopId, variantId),
                        ErpPrimaryKey = erpPrimaryKey,
                        ModelName = ProductVariantModelName,
                        OperationType = operationType
                    }
                );
            }

            if (!string.IsNullOrWhiteSpace(inventoryItemId))
            {
                mappings.Add(
                    new ModelKeyMapping
                    {
                        ShopifyPrimaryKey = new ShopifyPrimaryKey(shopId, inventoryItemId),
                        ErpPrimaryKey = erpPrimaryKey,
                        ModelName = InventoryItemModelName,
                        OperationType = operationType
                    }
                );
            }
        }

        return mappings;
    }

    /// <summary>
    /// The state is set in memory on every request and then saved in one batch call. The caller's
    /// array therefore reflects the new state as well.
    /// </summary>
    private async Task SetProcessingStateAsync(
        ConnectivityProcessingState processingState,
        IConnectivityChangeRequest[] changeRequests
    )
    {
        foreach (var changeRequest in changeRequests)
        {
            changeRequest.ProcessingState = processingState;
        }

        await _changeDetectionModule.UpdateChangeRequestsAsync(changeRequests);
    }

    private static string FormatUserErrors(ProductBundleOperationDto operation)
    {
        // When UserErrors is null, the result is an empty string instead of an exception.
        return string.Join("; ", (operation.UserErrors ?? []).Select(x => x.Message));
    }
}
