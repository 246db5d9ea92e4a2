// ReSharper disable once CheckNamespace
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk;
using VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Order;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Order;
using Microsoft.Extensions.Logging;
using VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Client;
using VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Configuration;
using VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Factory;
using VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Payment;
using VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Provider;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Search;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Processors
{
    /// <summary>
    /// Imports one shop's Shopify orders into the ERP, one order at a time. ImportOrdersAsync loads
    /// the import criteria and counts the matching orders, and it stops early when nothing
    /// qualifies. Otherwise it fetches a batch and builds per-run translation, payment-gateway and
    /// additional-field helpers, which CreateOrdersAsync shares across every order. Each order goes
    /// through the request factory and the order service client. A failure is logged and recorded
    /// in the import error list without stopping the loop. A success writes back ERP numbers, marks
    /// the order imported, registers the customer key and clears any earlier import error, in that
    /// order.
    /// </summary>
    internal class OrderProcessor
    {
        private readonly ILogger<OrderProcessor> _logger;

        private readonly OrderDataProvider _orderDataProvider;
        private readonly OrderServiceClient _orderServiceClient;
        private readonly OrderRequestFactory _orderRequestFactory;
        /// <summary>
        /// The Lazy wrappers create each dependency only on first access to Value, so a run that
        /// returns early never builds the translation, gateway or error contexts.
        /// </summary>
        private readonly Lazy<IOrderTranslationContext> _orderTranslationContext;
        private readonly Lazy<IMediumOfPaymentGatewayContext> _mediumOfPaymentGatewayContext;
        private readonly Lazy<IOrderImportOptions> _orderImportOptions;
        private readonly Lazy<IOrderImportErrorContext> _orderImportErrorContext;
        private readonly Lazy<IProcessingErrorContext> _processingErrorContext;
        private readonly Lazy<IOrderAdditionalFieldContext> _additionalFieldContext;
        private readonly Lazy<OrderMetafieldDefinitionInitializer> _orderMetafieldDefinitionInitializer;
        private readonly Lazy<CustomerKeyRegistration> _customerKeyRegistration;

        public OrderProcessor(ILogger<OrderProcessor> logger, OrderDataProvider orderDataProvider,
            OrderServiceClient orderServiceClient, OrderRequestFactory orderRequestFactory,
            Lazy<IOrderTranslationContext> orderTranslationContext,
            Lazy<IMediumOfPaymentGatewayContext> mediumOfPaymentGatewayContext,
            Lazy<IOrderImportOptions> orderImportOptions,
            Lazy<IOrderImportErrorContext> orderImportErrorContext,
            Lazy<IProcessingErrorContext> processingErrorContext,
            Lazy<IOrderAdditionalFieldContext> additionalFieldContext,
            Lazy<OrderMetafieldDefinitionInitializer> orderMetafieldDefinitionInitializer,
            Lazy<CustomerKeyRegistration> customerKeyRegistration)
        {
            _customerKeyRegistration = customerKeyRegistration;
            _orderImportErrorContext = orderImportErrorContext;
            _processingErrorContext = processingErrorContext;
            _additionalFieldContext = additionalFieldContext;
            _orderMetafieldDefinitionInitializer = orderMetafieldDefinitionInitializer;
            _orderImportOptions = orderImportOptions;
            _mediumOfPaymentGatewayContext = mediumOfPaymentGatewayContext;
            _orderRequestFactory = orderRequestFactory;
            _orderServiceClient = orderServiceClient;
            _orderDataProvider = orderDataProvider;
            _orderTranslationContext = orderTranslationContext;
            _logger = logger;
        }

        public async Task ImportOrdersAsync(short shopId, CancellationToken cancellationToken)
        {
            // The current UTC time is handed to the criteria, so they are built for the moment of
            // this run.
            var importOptions = await _orderImportOptions.Value.GetCriteriaAsync(shopId, DateTime.UtcNow, cancellationToken);

            _logger.LogInformation("Order import of shop {ShopId} uses the search query: {SearchQuery}", shopId, importOptions.ToSearchQuery());

            var orderCount = await _orderDataProvider.GetOrderCountAsync(shopId, importOptions, cancellationToken);

            // This runs before the early return, so a run that imports nothing still reports
            // orders held back only by their payment status.
            await LogPaymentStatusExclusionsAsync(shopId, importOptions, orderCount, cancellationToken);

            // The run ends here only if the count is zero or less and HasGiftCardCandidatesAsync
            // also finds nothing; a configured fulfillment status can therefore still lead to a
            // fetch when the plain count is zero.
            if (orderCount <= 0 && !await HasGiftCardCandidatesAsync(shopId, importOptions, cancellationToken))
            {
                return;
            }

            var batch = await _orderDataProvider.GetImportOrdersAsync(shopId, importOptions, cancellationToken);

            // The fetched figure is imported plus deferred; for example, 12 orders to import and 3
            // deferred log as 15 fetched.
            _logger.LogInformation(
                "Order import of shop {ShopId}: {FetchedCount} fetched, {DeferredCount} deferred by the grace period, {ImportCount} to import (count query capped at {CountLimit}).",
                shopId,
                batch.Orders.Length + batch.DeferredByGracePeriod,
                batch.DeferredByGracePeriod,
                batch.Orders.Length,
                2000);

            // UnseenMetafieldKeys holds configured keys that no fetched order carried; documents
            // are still created, just without those fields.
            if (batch.UnseenMetafieldKeys.Count > 0)
            {
                _logger.LogWarning(
                    "Order import of shop {ShopId}: the configured metafield(s) {Keys} were delivered by none of the {OrderCount} fetched order(s). As a rule the key does not exist in this shop - note that the key is case sensitive. The documents are created without those additional fields.",
                    shopId,
                    string.Join(", ", batch.UnseenMetafieldKeys),
                    batch.Orders.Length);
            }

            // The batch can be empty even with a positive count, for example when every fetched
            // order was deferred by the grace period.
            if (batch.Orders.IsNullOrEmpty())
            {
                return;
            }

            // The translations and gateway mappings are loaded once per run and reused for every
            // order in the batch.
            var orderTranslations = new OrderTranslationResolver(await _orderTranslationContext.Value.GetTranslationsAsync(shopId));

            var paymentMediums = new MediumOfPaymentGatewayResolver(await _mediumOfPaymentGatewayContext.Value.GetGatewaysAsync(shopId));

            var additionalFieldJournal = new AdditionalFieldJournal(shopId, _processingErrorContext, _logger, _additionalFieldContext);
            // Metafield arrivals for the whole batch are collected before any order is created,
            // together with the number of orders they were drawn from.
            additionalFieldJournal.CollectArrivals(batch.MetafieldArrivals, batch.Orders.Length);

            // The finally block flushes the journal even when CreateOrdersAsync throws or is
            // cancelled, so outcomes collected up to that point are not lost.
            try
            {
                await CreateOrdersAsync(shopId, batch, orderTranslations, paymentMediums, additionalFieldJournal, cancellationToken);
            }
            finally
            {
                await additionalFieldJournal.FlushAsync();
            }
        }

        /// <summary>
        /// Processes orders sequentially; one order's failure is caught inside the loop so the
        /// remaining orders are still attempted.
        /// </summary>
        private async Task CreateOrdersAsync(short shopId, OrderImportBatch batch, OrderTranslationResolver orderTranslations, MediumOfPaymentGatewayResolver paymentMediums, AdditionalFieldJournal additionalFieldJournal, CancellationToken cancellationToken)
        {
            foreach (var orderNode in batch.Orders)
            {
                // The check sits outside the try, so a cancellation between orders leaves the loop
                // instead of being recorded as an order failure.
                cancellationToken.ThrowIfCancellationRequested();

                _logger.LogInformation(
                    "Importing order {OrderName} ({OrderId}) of shop {ShopId}, payment status {FinancialStatus}, gateways {Gateways}, tags {Tags}.",
                    orderNode.Name,
                    orderNode.Id,
                    shopId,
                    orderNode.DisplayFinancialStatus,
                    string.Join(", ", orderNode.PaymentGatewayNames ?? new List<string>()),
                    string.Join(", ", orderNode.Tags ?? Array.Empty<string>()));

                try
                {
                    // Exceptions from building the request are caught and recorded the same way as
                    // a failed creation in the ERP.
                    var order = _orderRequestFactory.CreateOrderRequest(shopId, orderNode, orderTranslations, paymentMediums);

                    await ProcessSingleOrderAsync(shopId, order, orderNode, additionalFieldJournal, cancellationToken);
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Unable to create order {OrderName} ({OrderId}) of shop {ShopId}.", orderNode.Name, orderNode.Id, shopId);

                    // RecordFailureAsync catches its own errors, so recording a failure never
                    // breaks the loop.
                    await RecordFailureAsync(shopId, orderNode, e);
                }
            }
        }

        /// <summary>
        /// Without a fulfillment status in the criteria there is nothing to relax, so it returns
        /// false without a query. Otherwise it counts the orders matching the same criteria with
        /// the fulfillment status removed.
        /// </summary>
        private async Task<bool> HasGiftCardCandidatesAsync(short shopId, OrderImportCriteria criteria, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(criteria.FulfillmentStatus))
            {
                return false;
            }

            return await _orderDataProvider.GetOrderCountAsync(shopId, criteria.WithoutFulfillmentStatus(), cancellationToken) > 0;
        }

        /// <summary>
        /// A purely diagnostic count: it logs how many orders differ from the criteria only in
        /// payment status. Release-tag-only criteria are skipped.
        /// </summary>
        private async Task LogPaymentStatusExclusionsAsync(short shopId, OrderImportCriteria criteria, long matchingCount, CancellationToken cancellationToken)
        {
            if (criteria.IsReleaseTagOnly)
            {
                return;
            }

            try
            {
                // It copies every criterion except the financial status, which is widened to all
                // statuses.
                var otherPaymentStatuses = new OrderImportCriteria(OrderImportCriteria.AllFinancialStatuses, criteria.FulfillmentStatus, criteria.ExcludeTestOrders, criteria.CreatedBefore, criteria.ExcludedTags, criteria.ReleaseGate);

                var otherStatusCount = await _orderDataProvider.GetOrderCountAsync(shopId, otherPaymentStatuses, cancellationToken);

                // For example, 40 orders under any payment status minus 25 matching gives 15
                // excluded; zero or negative differences are not logged.
                var excludedCount = otherStatusCount - matchingCount;

                if (excludedCount <= 0)
                {
                    return;
                }

                _logger.LogInformation(
                    "Order import of shop {ShopId}: {ExcludedCount} order(s) match every criterion except the configured payment status and are therefore not imported.",
                    shopId,
                    excludedCount);
            }
            catch (Exception e)
            {
                // Any failure here is only a warning, so the diagnostic count can never stop the
                // import.
                _logger.LogWarning(e, "Unable to count the orders excluded by the payment status filter.");
            }
        }

        private async Task ProcessSingleOrderAsync(short shopId, OrderRequest order, OrderNode orderNode, AdditionalFieldJournal additionalFieldJournal, CancellationToken cancellationToken)
        {
            var orderResult = await _orderServiceClient.CreateOrderAsync(order);

            // Additional-field outcomes are collected before the success check, so failed
            // creations contribute to the journal too.
            additionalFieldJournal.Collect(orderNode.Id, orderResult.AdditionalFieldOutcomes);

            if (orderResult.Success)
            {
                await ProcessOrderSuccessAsync(shopId, order, orderNode, orderResult, cancellationToken);
                return;
            }

            // This exception reaches the catch in CreateOrdersAsync. There RecordFailureAsync
            // stores the text from DescribeFailedCreation as the failed step and the result's
            // details.
            throw new OrderCreationFailedException(DescribeFailedCreation(orderNode, orderResult), orderResult.Message, orderResult.Details);
        }

        /// <summary>
        /// Writes the failed import of the order to the administrator's import error list. Recording is a side
        /// effect of a failed import: a failure to record must neither abort the import of the remaining orders
        /// nor hide the original failure, therefore everything is caught and only logged.
        /// </summary>
        private async Task RecordFailureAsync(short shopId, OrderNode orderNode, Exception exception)
        {
            try
            {
                // The cast yields null for any other exception type, which then falls back to the
                // exception's type name and message.
                var orderCreationFailed = exception as OrderCreationFailedException;

                await _orderImportErrorContext.Value.RecordAsync(new Data.Context.Sdk.Model.OrderImportError
                {
                    ShopId = shopId,
                    ShopifyOrderId = orderNode.Id ?? string.Empty,
                    OrderName = orderNode.Name,
                    FailedStep = string.IsNullOrWhiteSpace(orderCreationFailed?.FailedStep) ? exception.GetType().Name + ": " + exception.Message : orderCreationFailed.FailedStep,
                    Details = orderCreationFailed is { Details: { Length: > 0 } } ? string.Join(Environment.NewLine, orderCreationFailed.Details) : null
                });
            }
            catch (Exception recordException)
            {
                _logger.LogError(recordException, "Unable to record the failed import of order {OrderName} ({OrderId}) of shop {ShopId}.", orderNode.Name, orderNode.Id, shopId);
            }
        }

        // ReSharper disable once MemberCanBeInternal
        internal static string DescribeFailedCreation(OrderNode orderNode, OrderResult orderResult)
        {
            var text = new StringBuilder();

            text.AppendLine($"Unable to create order '{orderNode.Id}'!");

            // When no Order SDK is attached the result is the default instance; its Status is then simply the default value of the enum and not a statement made by the ERP.
            if (!string.IsNullOrWhiteSpace(orderResult.OrderId)
                || !string.IsNullOrWhiteSpace(orderResult.ErpInternalOrderNumber)
                || !string.IsNullOrWhiteSpace(orderResult.ErpDisplayOrderNumber)
                || !string.IsNullOrWhiteSpace(orderResult.ErpAccountNumber))
            {
                text.AppendLine($"{nameof(orderResult.OrderId)}: {orderResult.OrderId}")
                    .AppendLine($"{nameof(orderResult.ErpInternalOrderNumber)}: {orderResult.ErpInternalOrderNumber}")
                    .AppendLine($"{nameof(orderResult.ErpDisplayOrderNumber)}: {orderResult.ErpDisplayOrderNumber}")
                    .AppendLine($"{nameof(orderResult.ErpAccountNumber)}: {orderResult.ErpAccountNumber}")
                    .AppendLine($"{nameof(orderResult.OrderStatus)}: {orderResult.OrderStatus}");
            }
            else
            {
                text.AppendLine("The ERP returned no result - the document creation was not reached. The status of the result is therefore not reported here; it would only be the default of the enum.");
            }

            text.AppendLine(string.IsNullOrWhiteSpace(orderResult.Message) ? "Message: <none>" : "Message: " + orderResult.Message);

            return text.ToString();
        }
        
        /// <summary>
        /// The steps run in a fixed order: write ERP numbers, mark the order imported, register the
        /// customer key, then clear the import error. An exception from any step except the last is
        /// recorded as a failure of the order.
        /// </summary>
        private async Task ProcessOrderSuccessAsync(short shopId, OrderRequest order, OrderNode orderNode, OrderResult orderResult, CancellationToken cancellationToken)
        {
            // This throws into the loop's catch after the ERP document was already created by the
            // client call.
            if (string.IsNullOrWhiteSpace(orderNode.Id))
            {
                throw new InvalidOperationException("Imported order does not have an id!");
            }

            // Before the order is flagged as imported: an order that is flagged as imported is no longer fetched, so the ERP numbers would never find their way to it.
            await WriteErpNumbersAsync(shopId, orderNode.Id, orderResult, cancellationToken);

            // Marking failures are rethrown with the order id added, so the recorded failed step
            // names the order.
            try
            {
                await _orderDataProvider.MarkOrderAsImportedAsync(shopId, orderNode.Id, cancellationToken);
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("Unable to mark order as imported '" + orderNode.Id + "'!", e);
            }

            // The registration is not wrapped, so its exception propagates and the order is
            // recorded as failed even though it is already marked imported.
            await _customerKeyRegistration.Value.RegisterAsync(shopId, order.Customer, orderResult, cancellationToken);

            try
            {
                // Clearing the previous error entry is best effort; a failure only logs a warning.
                await _orderImportErrorContext.Value.ClearAsync(shopId, orderNode.Id);
            }
            catch (Exception e)
            {
                _logger.LogWarning(e, "Unable to clear the import error of order {OrderName} ({OrderId}) of shop {ShopId}.", orderNode.Name, orderNode.Id, shopId);
            }
        }

        /// <summary>
        /// Writes the ERP numbers back to the order when the metafield write-back is enabled for the shop. A failure
        /// does not make an imported order a failure: the document exists in the ERP and marking the order would
        /// no longer happen, so the order would be created again on the next run.
        /// </summary>
        private async Task WriteErpNumbersAsync(short shopId, string orderId, OrderResult orderResult, CancellationToken cancellationToken)
        {
            try
            {
                // When write-back is disabled for the shop, nothing is written and no metafield
                // definitions are ensured.
                if (!await _orderImportOptions.Value.IsMetafieldWriteBackEnabledAsync(shopId, cancellationToken))
                {
                    return;
                }

                // The metafield definitions are ensured before the values are written to the
                // order.
                await _orderMetafieldDefinitionInitializer.Value.EnsureAsync(shopId, cancellationToken);

                // Only the account number and the display order number are written; the internal
                // order number and the order id stay in the ERP result.
                await _orderDataProvider.WriteErpNumbersAsync(shopId, orderId, orderResult.ErpAccountNumber, orderResult.ErpDisplayOrderNumber, cancellationToken);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Unable to write the ERP numbers to order {OrderId} of shop {ShopId}. The document exists in the ERP and the order is still marked as imported; only the metafields are missing.", orderId, shopId);
            }
        }
    }
}
