using System.Globalization;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Exceptions;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Processing;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.OrderStatus;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.OrderFulfillment;
using VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Const;
using VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Configuration;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Processors;

/// <summary>
/// Consumes the order-status queue filled from Sage delivery notes and posts
/// fulfillments to Shopify for delivered lines.
///
/// Allocation: a delivery names the quantity per <c>OrderLineItemID</c>
/// and knows nothing about Shopify's fulfillment orders. The old code drove
/// <c>fulfillmentCreateV2</c> off the fulfillment order lists returned by
/// <c>order.fulfillmentOrders</c> and matched them to the entry by
/// <c>orderPositionId</c> – bundle components are exactly the case the typed
/// model exists to catch. Here the entries allocate the positions by id,
/// independently of how many entries one delivery produced, and
/// fulfillment orders are only a means to move each allocation over.
/// </summary>
internal class OrderStatusProcessor {
    private const string CancelledFulfillmentOrderState = "CANCELLED";
    private const string CancelReason = "OTHER";
    private const string PartialCancellationModelName = "OrderPartialCancellation";

    // Transient failures can clear up, but a line whose order position no longer
    // exists or whose model keeps throwing never will. Without a counter those
    // entries stayed in the queue forever and the processor re-attempted them in
    // a loop.
    private const int MaxTransferAttempts = 10;

    private const string FulfillmentModelName = "Fulfillment";
    private const string ReturnModelName = "OrderReturn";
    private const string CreditModelName = "OrderCredit";

    private const string UnverifiedReturnLineItemType = "UnverifiedReturnLineItem";

    private const string ReturnReasonHandle = "other-reason";

    private const string ReturnNoteMarker = "[Sage100Connect]";

    private static readonly HashSet<string> OpenFulfillmentOrderStates = FulfillmentOrderStates.Open;

    // Which of the `Order.transactions` the refund may spend.
    private static readonly HashSet<string> RefundableTransactionKinds = new(StringComparer.OrdinalIgnoreCase) {
        "SALE",
        "CAPTURE"
    };

    private static readonly HashSet<string> ClosedReturnStates = new(StringComparer.OrdinalIgnoreCase) {
        "CANCELED",
        "DECLINED"
    };

    private static readonly HashSet<string> SettledTransactionStates = new(StringComparer.OrdinalIgnoreCase) {
        "SUCCESS",
        "PENDING"
    };

    private readonly ILogger<OrderStatusProcessor> _logger;
    private readonly IGraphQLClientFactory _orderClientFactory;
    private readonly IOrderStatusQueueContext _orderStatusQueueContext;
    private readonly IProcessingErrorContext _processingErrorContext;
    private readonly IOrderStatusOptions _options;

    public OrderStatusProcessor(
        ILogger<OrderStatusProcessor> logger,
        IGraphQLClientFactory orderClientFactory,
        IOrderStatusQueueContext orderStatusQueueContext,
        IProcessingErrorContext processingErrorContext,
        IOrderStatusOptions options) {
        _logger = logger;
        _orderClientFactory = orderClientFactory;
        _orderStatusQueueContext = orderStatusQueueContext;
        _processingErrorContext = processingErrorContext;
        _options = options;
    }

    public async Task RunAsync(short shopId, CancellationToken cancellationToken) {
        var entries = await _orderStatusQueueContext.GetByShopIdAsync(shopId);
        if (entries.IsNullOrEmpty()) {
            return;
        }

        var client = _orderClientFactory.GetOrderClient(shopId);
        await ProcessPaymentsAsync(client, entries, cancellationToken);
        await ProcessFulfillmentsAsync(client, shopId, entries, cancellationToken);

        // Before the cancellations, so that an order receiving both a return and
        // a cancellation is handled by exactly one of them depending on what Sage
        // explicitly asked for rather than by queue order.
        await ProcessReturnsAsync(client, shopId, entries, cancellationToken);
        await ProcessPartialCancellationsAsync(client, shopId, entries, cancellationToken);
        await ProcessCancellationsAsync(client, shopId, entries, cancellationToken);
        await ProcessCreditsAsync(client, shopId, entries, cancellationToken);
    }

    /// <summary>
    /// Credit notes from Sage, paid back as money on the original order.
    ///
    /// <para>The refund is the entry's own figure, nothing assembled here. One
    /// authoritative document carries one authoritative amount, so a second
    /// figure is either what the basis question tried to avoid or the same
    /// number twice – which would pay the customer for the goods once and for
    /// the shipping again (dispute resolved 2026-05-19).</para>
    ///
    /// <para>Idempotent per document, because a refund done twice is money
    /// Shopify never hands back: after the HTTP call has succeeded, an exception
    /// leaves the queue entry behind, and a redelivery or queue roll-back then
    /// runs <c>refundCreate</c> a second time. The document reference travels in
    /// the refund note and is matched against the order's existing refunds
    /// before that call happens.</para>
    /// </summary>
    private async Task ProcessCreditsAsync(IOrderClient client, short shopId, OrderStatusQueue[] entries, CancellationToken cancellationToken) {
        var creditEntries = entries.Where(x => x.StatusType == OrderStatusType.Credit).ToArray();
        if (creditEntries.Length == 0) {
            return;
        }

        // Master switch. Looked up once per run, not once per entry –
        // an entry waiting in the queue for days still obeys what is set when
        // the refund is actually about to happen.
        var cancelRefund = await _options.GetCancelRefundAsync(shopId, cancellationToken);
        if (!cancelRefund) {
            _logger.LogInformation(
                $"Refunds are switched off for shop {shopId}; {creditEntries.Length} credit note(s) are " +
                "dropped without paying.");
            await DiscardAsync(creditEntries, cancellationToken);
            return;
        }

        var cancelledOrders = entries
            .Where(x => x.StatusType == OrderStatusType.Cancellation)
            .Select(x => x.OrderId)
            .ToHashSet(StringComparer.Ordinal);

        foreach (var entry in creditEntries) {
            cancellationToken.ThrowIfCancellationRequested();

            // A cancelled order must not be refunded directly – `orderCancel` with
            // `refund: true` already pays the captured transactions back, and a
            // refund on top would pay the customer twice for the same money.
            if (cancelledOrders.Contains(entry.OrderId)) {
                _logger.LogInformation(
                    $"Order '{entry.OrderId}' is being cancelled; its credit note is left to the cancellation.");
                await _orderStatusQueueContext.DeleteAsync(entry, cancellationToken);
                continue;
            }

            try {
                await ProcessOrderCreditAsync(client, shopId, entry, cancellationToken);
            }
            catch (ShopifyThrottleException exception) {
                _logger.LogWarning(exception, $"Throttled while crediting order '{entry.OrderId}'; retrying later.");
                break;
            }
            catch (Exception exception) {
                _logger.LogError(exception, $"Credit note failed for order '{entry.OrderId}'; keeping it queued.");
                await KeepOrDeadLetterAsync(
                    new[] { entry },
                    shopId,
                    entry.OrderId,
                    CreditModelName,
                    exception.Message,
                    cancellationToken);
            }
        }
    }

    private async Task ProcessOrderCreditAsync(IOrderClient client, short shopId, OrderStatusQueue entry, CancellationToken cancellationToken) {
        // The amount is what GetOrderStatusQueue already decided to carry.
        // Recomputing it here from whatever the wire carries now is what left
        // Shopify asked for 0.00 and refused it – Sage's UnitPriceNet feeds
        // straight in as LinePriceGross with no tax on the line, so the
        // fold produced exactly nothing.
        if (entry.RefundAmount is not > 0) {
            await RecordErrorAsync(shopId, entry.OrderId, CreditModelName,
                erpPrimaryKey: null,
                "The credit note carries no usable amount. Sage states it in net prices, and without a tax rate " +
                "per position the gross figure could only be guessed.");
            await _orderStatusQueueContext.DeleteAsync(entry, cancellationToken);
            return;
        }

        // No suffix without Sage's own number: a credit note
        // posted against an already-credited order reaches this processor as a
        // second entry, and a run-scoped suffix gives it a note the marker check
        // below cannot recognise – so it would be refunded as well, paying the
        // same money twice. Without the number there is nothing to mark a
        // refund's note with, so a repeat run cannot be told from a second
        // credit note and the entry is dead-lettered instead of refunded.
        var note = BuildCreditNote(entry);
        if (note is null) {
            await RecordErrorAsync(shopId, entry.OrderId, CreditModelName,
                erpPrimaryKey: null,
                "The credit note carries no document reference, so a repeat run could not be told from a second " +
                "credit note on the same order. Refunding it would risk paying twice, or swallowing the next one.");
            await _orderStatusQueueContext.DeleteAsync(entry, cancellationToken);
            return;
        }

        var context = await client.GetOrderRefundContextAsync(entry.OrderId, cancellationToken);
        if ((context.Order?.Refunds ?? []).Any(x => string.Equals(x.Note, note, StringComparison.Ordinal))) {
            _logger.LogInformation($"Credit note already refunded on order '{entry.OrderId}': {note}");
            await _orderStatusQueueContext.DeleteAsync(entry, cancellationToken);
            return;
        }

        await RefundAmountAsync(
            client,
            shopId,
            entry.OrderId,
            context,
            entry.RefundAmount.Value,
            decimal.Zero,
            CreditModelName,
            note,
            cancellationToken);

        await _orderStatusQueueContext.DeleteAsync(entry, cancellationToken);
    }

    /// <summary>
    /// The Sage document reference as Shopify will show it on the refund, or
    /// null if Sage sent none. No fallback, because a per-run counter cannot
    /// be told apart from the next run's number.
    /// </summary>
    private static string? BuildCreditNote(OrderStatusQueue entry) =>
        string.IsNullOrWhiteSpace(entry.Reason)
            ? null
            : $"{ReturnNoteMarker} {entry.Reason}";

    private async Task ProcessPaymentsAsync(IOrderClient client, OrderStatusQueue[] entries, CancellationToken cancellationToken) {
        foreach (var entry in entries.Where(x => x.StatusType == OrderStatusType.Payment)) {
            cancellationToken.ThrowIfCancellationRequested();

            try {
                await client.MarkOrderAsPaidAsync(entry.OrderId, cancellationToken);
                await _orderStatusQueueContext.DeleteAsync(entry, cancellationToken);
            }
            catch (ShopifyThrottleException exception) {
                // Throttling is transient: leave the entry queued and let the next run retry it.
                _logger.LogWarning(exception,
                    $"Throttled while marking '{entry.OrderId}' as paid; retrying later.");
                break;
            }
            catch (Exception exception) {
                // The model filled `OrderId` from Shopify itself and catches the
                // errors of the request, but can still throw (invalid JSON ...).
                // A thrown exception cancels the run, the payment stays queued and
                // OrderReadyToPayAsync hands the very same order back every run.
                _logger.LogWarning(exception,
                    $"orderMarkAsPaid failed for '{entry.OrderId}'; dropping queue entry.");
                await _orderStatusQueueContext.DeleteAsync(entry, cancellationToken);
            }
        }
    }

    private async Task ProcessCancellationsAsync(IOrderClient client, short shopId, OrderStatusQueue[] entries, CancellationToken cancellationToken) {
        var cancellationEntries = entries.Where(x => x.StatusType == OrderStatusType.Cancellation).ToArray();
        if (cancellationEntries.Length is 0) {
            return;
        }

        // Both are switched off by default: running a number again must
        // not cancel a live order or pay the customer back without being asked.
        // Read once per run, not once per entry – the values barely change and
        // every lookup is a Sage round trip on the request path.
        var refund = await _options.GetCancelRefundAsync(shopId, cancellationToken);
        var notifyCustomer = await _options.GetCancelNotifyCustomerAsync(shopId, cancellationToken);

        foreach (var entry in cancellationEntries) {
            cancellationToken.ThrowIfCancellationRequested();

            try {
                await client.CancelOrderAsync(entry.OrderId, CancelReason, refund, false, notifyCustomer, entry.Reason, cancellationToken);
                await _orderStatusQueueContext.DeleteAsync(entry, cancellationToken);
            }
            catch (ShopifyThrottleException exception) {
                _logger.LogWarning(exception,
                    $"Throttled while cancelling '{entry.OrderId}'; retrying later.");
                break;
            }
            catch (Exception exception) {
                _logger.LogWarning(exception,
                    $"orderCancel failed for '{entry.OrderId}'; dropping queue entry.");
                await _orderStatusQueueContext.DeleteAsync(entry, cancellationToken);
            }
        }
    }

    /// <summary>
    /// Return-status entries from Sage.
    ///
    /// A return coming from Sage is, in effect, put on the way back into the
    /// warehouse again – which changes what counts as "returned" in Shopify.
    /// </summary>
    /// <remarks>
    /// The GraphQL Admin API has no reason enum: a return line carries a free
    /// string <c>returnReasonNote</c>, and the only structured handle is a
    /// store-wide <c>ReturnReasonDefinition</c> – here <c>other-reason</c>.
    /// Sage's reason travels in the note.
    /// </remarks>
    private async Task ProcessReturnsAsync(IOrderClient client, short shopId, OrderStatusQueue[] entries, CancellationToken cancellationToken) {
        var returnEntries = entries.Where(x => x.StatusType == OrderStatusType.Return).ToArray();
        if (returnEntries.Length == 0) {
            return;
        }

        // Read once per run, like the cancellation switches.
        var notifyCustomer = await _options.GetCancelNotifyCustomerAsync(shopId, cancellationToken);
        var refund = await _options.GetCancelRefundAsync(shopId, cancellationToken);

        // Resolved once per run.
        var reasonId = await ResolveReturnReasonAsync(client, cancellationToken);
        if (reasonId is null) {
            await RecordReturnErrorAsync(shopId, returnEntries[0].OrderId, null,
                $"The shop offers no return reason with the handle '{ReturnReasonHandle}'. A return cannot be " +
                "opened without one.");
            return;
        }

        foreach (var orderGroup in returnEntries.GroupBy(x => x.OrderId)) {
            cancellationToken.ThrowIfCancellationRequested();

            // Cancelling an order settles its returns itself (`orderCancel` with
            // `restockReturn` refunds and restocks every open return), and
            // attaching a second return here would settle the same quantity again
            // and fail outright. Leave the entries queued and say where it went –
            // the next run, after the cancellation, finds nothing left under
            // REQUESTED and drops the entry as empty work.
            if (entries.Any(x => x.StatusType == OrderStatusType.Cancellation && x.OrderId == orderGroup.Key)) {
                _logger.LogInformation(
                    $"Order '{orderGroup.Key}' is being cancelled in this run; its return is left queued.");
                continue;
            }

            try {
                await ProcessOrderReturnAsync(
                    client,
                    shopId,
                    orderGroup.Key,
                    orderGroup.ToArray(),
                    reasonId,
                    notifyCustomer,
                    refund,
                    cancellationToken);
            }
            catch (ShopifyThrottleException exception) {
                _logger.LogWarning(exception, $"Throttled while returning on order '{orderGroup.Key}'; retrying later.");
                break;
            }
            catch (MissingFulfillmentException exception) {
                // The goods are not there yet. Keep the work queued for the next run
                // instead of settling the money without taking the stock back.
                _logger.LogInformation(exception.Message);
                await KeepOrDeadLetterAsync(orderGroup, shopId, orderGroup.Key, ReturnModelName, exception.Message, cancellationToken);
            }
            catch (UnattributableReturnException exception) {
                _logger.LogWarning(exception.Message);
                await KeepOrDeadLetterAsync(orderGroup, shopId, orderGroup.Key, ReturnModelName, exception.Message, cancellationToken);
            }
            catch (Exception exception) {
                // A return that cannot be opened must not restock anything.
                _logger.LogError(exception, $"Return failed for order '{orderGroup.Key}'.");
                await RecordReturnErrorAsync(shopId, orderGroup.Key, null, exception.Message);
                await DiscardAsync(orderGroup, cancellationToken);
            }
        }
    }

    private async Task ProcessOrderReturnAsync(
        IOrderClient client,
        short shopId,
        string orderId,
        OrderStatusQueue[] entries,
        string reasonId,
        bool notifyCustomer,
        bool refund,
        CancellationToken cancellationToken) {
        var returns = (await client.GetOrderReturnStateAsync(orderId, cancellationToken)).Order?.Returns?.Nodes ?? [];

        // A return an earlier run opened but never settled is finished first,
        // instead of opening a second one over the same quantity.
        var existingReturn = returns.FirstOrDefault(IsUnsettledOwnReturn);
        if (existingReturn is not null) {
            _logger.LogInformation($"Continuing the unsettled return '{existingReturn.Id}' on order '{orderId}'.");
            await SettleReturnAsync(client, shopId, orderId, existingReturn, notifyCustomer, cancellationToken);
            await DiscardAsync(entries, cancellationToken);
            return;
        }

        // Opening a second return on an order that already carries an open one
        // would let a quantity be returned twice in one database state.
        GuardAttributableReturns(orderId, returns);

        var alreadyReturned = BuildAlreadyReturned(returns);
        var fulfillmentLines = await LoadFulfillmentLinesAsync(client, orderId, cancellationToken);

        var lines = new List<ReturnLineInput>();
        var contributing = new List<OrderStatusQueue>();

        foreach (var entry in entries) {
            var outstanding = await ResolveOutstandingReturnAsync(shopId, orderId, entry, alreadyReturned);
            if (outstanding <= 0) {
                continue;
            }

            lines.AddRange(AllocateReturn(entry.OrderPositionId!, outstanding, fulfillmentLines));
            contributing.Add(entry);
        }

        if (lines.Count is 0) {
            _logger.LogInformation($"Nothing left to return on order '{orderId}'.");
            await DiscardAsync(entries, cancellationToken);
            return;
        }

        // The first reason Sage gave names the whole document. The marker lets a
        // later run recognise the return as one of its own.
        var documentReason = entries
            .Select(x => x.Reason)
            .FirstOrDefault(x => !string.IsNullOrWhiteSpace(x));
        var documentNote = $"{ReturnNoteMarker} {documentReason ?? "Ruecknahme"}";

        var createData = await client.CreateReturnAsync(orderId, lines, reasonId, documentNote, cancellationToken);
        var openedReturn = createData.ReturnCreate?.Return;
        if (openedReturn?.Id is null) {
            await RecordReturnErrorAsync(shopId, orderId, null, "Shopify opened no return.");
            await DiscardAsync(entries, cancellationToken);
            return;
        }

        await SettleReturnAsync(client, shopId, orderId, openedReturn, notifyCustomer, cancellationToken);
        await DiscardAsync(entries, cancellationToken);
    }

    /// <summary>
    /// Settles every line of the open return(s) at their full requested quantity.
    /// A fresh return holds one node per record; when settlement is re-entered on a
    /// return opened by the previous run, every unsettled line is processed in turn.
    /// </summary>
    private async Task SettleReturnAsync(
        IOrderClient client,
        short shopId,
        string orderId,
        ReturnNode openedReturn,
        bool notifyCustomer,
        CancellationToken cancellationToken) {
        var process = (openedReturn.ReturnLineItems?.Nodes ?? [])
            .Where(x => !string.IsNullOrWhiteSpace(x.Id) && x.UnprocessedQuantity > 0)
            .Select(x => new ReturnProcessLineInput(x.Id, x.UnprocessedQuantity))
            .ToArray();
        if (process.Length is 0) {
            return;
        }

        await client.ProcessReturnAsync(openedReturn.Id, process, notifyCustomer, ReturnNoteMarker, cancellationToken);
    }

    /// <summary>
    /// Open return lines that name no order line make it impossible to tell how
    /// much already came back, so no further return is opened on such an order.
    /// </summary>
    private static void GuardAttributableReturns(string orderId, IEnumerable<ReturnNode> returns) {
        var unattributed = returns
            .Where(x => !ClosedReturnStates.Contains(x.Status ?? string.Empty))
            .SelectMany(x => x.ReturnLineItems?.Nodes ?? [])
            .Where(x => x.Quantity > 0 && x.FulfillmentLineItem?.LineItem?.Id is null)
            .ToArray();
        if (unattributed.Length is 0) {
            return;
        }

        var unverified = unattributed.Count(x => string.Equals(x.TypeName, UnverifiedReturnLineItemType, StringComparison.Ordinal));
        throw new UnattributableReturnException(
            $"Order '{orderId}' has {unattributed.Length} open return line(s) without an order line, {unverified} of them unverified. How much already came back cannot be established, so " +
            "returning now could refund the same goods twice.");
    }

    /// <summary>
    /// Returned quantity per order line, summed over every return that is not closed.
    /// </summary>
    private static Dictionary<string, int> BuildAlreadyReturned(IEnumerable<ReturnNode> returns) {
        var alreadyReturned = new Dictionary<string, int>(StringComparer.Ordinal);

        foreach (var openReturn in returns.Where(x => !ClosedReturnStates.Contains(x.Status ?? string.Empty))) {
            foreach (var returnLine in openReturn.ReturnLineItems?.Nodes ?? []) {
                var orderLineItemId = returnLine.FulfillmentLineItem?.LineItem?.Id;
                if (string.IsNullOrWhiteSpace(orderLineItemId)) {
                    continue;
                }

                alreadyReturned[orderLineItemId] = alreadyReturned.GetValueOrDefault(orderLineItemId) + returnLine.Quantity;
            }
        }

        return alreadyReturned;
    }

    /// <summary>
    /// The shipped lines a return can be opened against. Without any, the goods
    /// have not left yet and the return waits.
    /// </summary>
    private static async Task<List<ReturnableFulfillmentLine>> LoadFulfillmentLinesAsync(
        IOrderClient client,
        string orderId,
        CancellationToken cancellationToken) {
        var fulfillments = (await client.GetOrderFulfillmentLineItemsAsync(orderId, cancellationToken)).Order?.Fulfillments ?? [];

        var lines = fulfillments
            .SelectMany(x => x.FulfillmentLineItems?.Nodes ?? [])
            .Where(x => !string.IsNullOrWhiteSpace(x.Id) && !string.IsNullOrWhiteSpace(x.LineItem?.Id))
            .Select(x => new ReturnableFulfillmentLine(x.Id, x.LineItem!.Id, x.Quantity))
            .ToList();

        if (lines.Count is 0) {
            throw new MissingFulfillmentException($"Order '{orderId}' has no shipment line yet; the return waits for the delivery.");
        }

        return lines;
    }

    private async Task<int> ResolveOutstandingReturnAsync(
        short shopId,
        string orderId,
        OrderStatusQueue entry,
        IReadOnlyDictionary<string, int> alreadyReturned) {
        if (string.IsNullOrWhiteSpace(entry.OrderPositionId) || entry.Quantity is null) {
            await RecordReturnErrorAsync(shopId, orderId, entry.OrderPositionId,
                "Queue entry carries no order position or no quantity.");
            return 0;
        }

        return entry.Quantity.Value - alreadyReturned.GetValueOrDefault(entry.OrderPositionId);
    }

    private static IEnumerable<ReturnLineInput> AllocateReturn(
        string orderPositionId,
        int outstanding,
        List<ReturnableFulfillmentLine> fulfillmentLines) {
        foreach (var fulfillmentLine in fulfillmentLines.Where(x => x.OrderLineItemId == orderPositionId)) {
            if (outstanding <= 0) {
                break;
            }

            var quantity = Math.Min(outstanding, fulfillmentLine.Available);
            if (quantity <= 0) {
                continue;
            }

            fulfillmentLine.Consume(quantity);
            outstanding -= quantity;

            yield return new ReturnLineInput(fulfillmentLine.FulfillmentLineItemId, quantity);
        }
    }

    /// <summary>
    /// A return this service opened (its lines carry the marker) that still has
    /// unprocessed quantity.
    /// </summary>
    private static bool IsUnsettledOwnReturn(ReturnNode candidate) {
        if (ClosedReturnStates.Contains(candidate.Status ?? string.Empty)) {
            return false;
        }

        var returnLines = candidate.ReturnLineItems?.Nodes ?? [];
        return returnLines.Any(x => x.UnprocessedQuantity > 0)
            && returnLines.Any(x => x.ReturnReasonNote?.StartsWith(ReturnNoteMarker, StringComparison.Ordinal) == true);
    }

    private static async Task<string?> ResolveReturnReasonAsync(IOrderClient client, CancellationToken cancellationToken) {
        var definitions = (await client.GetReturnReasonDefinitionsAsync(cancellationToken)).ReturnReasonDefinitions?.Nodes ?? [];
        return definitions
            .FirstOrDefault(x => !x.Deleted && string.Equals(x.Handle, ReturnReasonHandle, StringComparison.OrdinalIgnoreCase))
            ?.Id;
    }

    /// <summary>
    /// Keeps the entries queued for another attempt, or gives up on them once
    /// they have failed <see cref="MaxTransferAttempts"/> times.
    /// </summary>
    private async Task KeepOrDeadLetterAsync(
        IEnumerable<OrderStatusQueue> entries,
        short shopId,
        string orderId,
        string modelName,
        string message,
        CancellationToken cancellationToken) {
        foreach (var entry in entries) {
            if (entry.Attempts + 1 < MaxTransferAttempts) {
                await _orderStatusQueueContext.RecordAttemptAsync(entry, cancellationToken);
                continue;
            }

            _logger.LogError(
                $"Giving up on queue entry '{entry.OrderStatusUId}' of order '{orderId}' after {entry.Attempts + 1} attempts: {message}");
            await _processingErrorContext.InsertAsync(new ProcessingError {
                ErpPrimaryKey = entry.OrderPositionId ?? orderId,
                ShopifyId = orderId,
                ShopId = shopId,
                ModelName = modelName,
                ErrorType = ProcessingErrorType.MaxRetriesExceeded,
                OperationType = CrudOperationType.Update,
                Message = $"Given up after {entry.Attempts + 1} attempts: {message}",
                Retries = entry.Attempts + 1,
                CreatedAt = DateTime.Now
            });
            await _orderStatusQueueContext.DeleteAsync(entry, cancellationToken);
        }
    }

    private async Task RecordReturnErrorAsync(short shopId, string orderId, string? orderPositionId, string message) {
        _logger.LogWarning($"Return, order '{orderId}': {message}");
        await _processingErrorContext.InsertAsync(new ProcessingError {
            ErpPrimaryKey = orderPositionId ?? orderId,
            ShopifyId = orderId,
            ShopId = shopId,
            ModelName = ReturnModelName,
            ErrorType = ProcessingErrorType.CrudAction,
            OperationType = CrudOperationType.Update,
            Message = message,
            CreatedAt = DateTime.Now
        });
    }

    private async Task RecordErrorAsync(short shopId, string orderId, string modelName, string? erpPrimaryKey, string message) {
        _logger.LogWarning($"{modelName}, order '{orderId}': {message}");
        await _processingErrorContext.InsertAsync(new ProcessingError {
            ErpPrimaryKey = erpPrimaryKey ?? orderId,
            ShopifyId = orderId,
            ShopId = shopId,
            ModelName = modelName,
            ErrorType = ProcessingErrorType.CrudAction,
            OperationType = CrudOperationType.Update,
            Message = message,
            CreatedAt = DateTime.Now
        });
    }

    /// <summary>
    /// The one idempotent payment used by credit notes and partial cancellations:
    /// a single <c>refundCreate</c>, driven by an amount and the
    /// transaction Shopify says owes it – never a second call and never a metafield.
    /// </summary>
    private async Task RefundAmountAsync(
        IOrderClient client,
        short shopId,
        string orderId,
        OrderRefundContextData context,
        decimal amount,
        decimal shippingAmount,
        string modelName,
        string? note,
        CancellationToken cancellationToken) {
        // Rounded to the cent.
        amount = decimal.Round(amount, 2, MidpointRounding.AwayFromZero);
        if (amount <= decimal.Zero) {
            return;
        }

        // The originating transaction the refund is spent from
        // (`parentId`/`gateway` were never sent at all, and nothing names a
        // provider). A refund without one is a request Shopify must reject.
        var transaction = context.Order?.Transactions?.FirstOrDefault(x =>
            string.Equals(x.Status, "SUCCESS", StringComparison.OrdinalIgnoreCase) &&
            RefundableTransactionKinds.Contains(x.Kind ?? string.Empty));
        if (transaction?.Id is null || string.IsNullOrWhiteSpace(transaction.Gateway)) {
            await RecordErrorAsync(shopId, orderId, modelName, null,
                $"{amount} is owed to the customer, but the order carries no settled transaction the " +
                "money could be returned through.");
            return;
        }

        // No fulfillment is claimed here any more. A cancelled order
        // never had one, and a return names its lines itself – settling the
        // document is `returnProcess`'s job, not a refund side effect. The
        // call carries the settled transaction and the shipping amount passed in.
        var refundCreate = await client.CreateRefundAsync(
            orderId,
            transaction.Gateway,
            transaction.Id,
            amount,
            shippingAmount,
            note,
            cancellationToken);

        // HTTP 200 is not evidence of money changing hands.
        await GuardRefundReachedTheCustomerAsync(shopId, orderId, modelName, amount, refundCreate, note);
    }

    /// <summary>
    /// Reads the outcome back through the fields Shopify reports it with. A
    /// user error, or a transaction left in a state that is not money, stays on
    /// the server log and in the refund team's audit store until
    /// someone settles the order – it is never swallowed.
    /// </summary>
    private async Task GuardRefundReachedTheCustomerAsync(
        short shopId,
        string orderId,
        string modelName,
        decimal amount,
        RefundCreateData refundCreate,
        string? note) {
        var transactions = refundCreate.RefundCreate?.Refund?.Transactions?.Nodes ?? [];
        var problems = transactions
            .Where(x => !SettledTransactionStates.Contains(x.Status ?? string.Empty))
            .ToArray();

        if (problems.Length is 0 && transactions.Count > 0) {
            return;
        }

        var states = problems.Length > 0
            ? string.Join(", ", problems.Select(x => x.Status ?? "?"))
            : "no transaction at all";
        var refunded = ParseAmount(refundCreate.RefundCreate?.Refund?.TotalRefundedSet?.ShopMoney?.Amount);

        await RecordErrorAsync(shopId, orderId, modelName, null,
            $"Shopify accepted the refund of {amount} without a user error, but the money did not reach the " +
            $"customer: transaction state {states}, {refunded} actually refunded. The order stays short by " +
            $"that amount until someone settles it through the payment provider.{(string.IsNullOrWhiteSpace(note) ? string.Empty : $" ({note})")}");
    }

    /// <summary>
    /// Overlapping CANCELLED statuses let the same quantity be cut twice:
    /// the order line is edited down to what Sage asks for, minus what the
    /// edit-session start already reports as cancelled.
    /// </summary>
    /// <remarks>
    /// Paying the customer back afterwards, per the dispute resolution
    /// (2026-05-19): shrinking the line does not pay anything, and "Save & Return"
    /// in the Shopify admin exists for exactly this. A surplus found after the
    /// commit is refunded once through a single `refundCreate` whose basis is
    /// Shopify's own overpayment figure.
    /// </remarks>
    private async Task ProcessPartialCancellationsAsync(IOrderClient client, short shopId, OrderStatusQueue[] entries, CancellationToken cancellationToken) {
        var partialEntries = entries.Where(x => x.StatusType == OrderStatusType.PartialCancellation).ToArray();
        if (partialEntries.Length is 0) {
            return;
        }

        // Resolved once per run, like the other cancellation switches: the same
        // values are wanted for every edited order in the queue.
        var notifyCustomer = await _options.GetCancelNotifyCustomerAsync(shopId, cancellationToken);
        var refund = await _options.GetCancelRefundAsync(shopId, cancellationToken);

        foreach (var orderGroup in partialEntries.GroupBy(x => x.OrderId)) {
            cancellationToken.ThrowIfCancellationRequested();

            try {
                await ProcessOrderPartialCancellationAsync(
                    client,
                    shopId,
                    orderGroup.Key,
                    orderGroup.ToArray(),
                    notifyCustomer,
                    refund,
                    cancellationToken);
            }
            catch (ShopifyThrottleException exception) {
                _logger.LogWarning(exception, $"Throttled while editing order '{orderGroup.Key}'; retrying later.");
                break;
            }
            catch (Exception exception) {
                _logger.LogError(exception, $"Partial cancellation failed for order '{orderGroup.Key}'.");
                await RecordPartialCancellationErrorAsync(shopId, orderGroup.Key, null, exception.Message);
                await DiscardAsync(orderGroup, cancellationToken);
            }
        }
    }

    private async Task ProcessOrderPartialCancellationAsync(
        IOrderClient client,
        short shopId,
        string orderId,
        OrderStatusQueue[] entries,
        bool notifyCustomer,
        bool refund,
        CancellationToken cancellationToken) {
        var editBegin = await client.BeginOrderEditAsync(orderId, cancellationToken);
        var calculatedOrder = editBegin.OrderEditBegin?.CalculatedOrder;
        var calculatedLines = calculatedOrder?.LineItems?.Nodes;

        if (string.IsNullOrWhiteSpace(calculatedOrder?.Id) || calculatedLines is null) {
            await RecordPartialCancellationErrorAsync(shopId, orderId, null,
                "Shopify returned no editable order. The order may be archived or paid in a way that forbids editing.");
            await DiscardAsync(entries, cancellationToken);
            return;
        }

        var staged = 0;
        foreach (var entry in entries) {
            var resolved = await ResolveTargetQuantityAsync(shopId, orderId, entry, calculatedLines);
            if (resolved is not (var line, var targetQuantity)) {
                continue;
            }

            // Already at the target: staging the same quantity again is a no-op
            // at best and `invalid` at worst, so it is not worth an HTTP request.
            if (line.EditableQuantity == targetQuantity) {
                continue;
            }

            await client.SetOrderEditQuantityAsync(calculatedOrder.Id, line.Id, targetQuantity, cancellationToken);
            staged++;
        }

        if (staged is 0) {
            // Nothing to change – closing the session anyway would put the order
            // into UPDATED even though no edit happened.
            _logger.LogInformation($"Nothing to change on order '{orderId}'; the edit session is dropped.");
            await DiscardAsync(entries, cancellationToken);
            return;
        }

        // The staff note is the one free text the two models can agree on; the
        // notification is atomic with the commit, so the customer is informed
        // exactly once, or not at all.
        var staffNote = entries
            .Select(x => x.Reason)
            .FirstOrDefault(x => !string.IsNullOrWhiteSpace(x));

        await client.CommitOrderEditAsync(calculatedOrder.Id, notifyCustomer, staffNote, cancellationToken);

        if (refund) {
            await RefundOverpaymentAsync(client, shopId, orderId, staffNote, cancellationToken);
        }

        await DiscardAsync(entries, cancellationToken);
    }

    /// <summary>
    /// Translates what Sage asks into what Shopify will accept:
    /// <para>
    /// Sage asks for what REMAINS of a line; <c>calculatedLineItems</c> does
    /// not count what was already cut. The old code shrank the line by the
    /// requested amount and commit failed with <c>invalid('A fulfilled item
    /// can... not be cut back to less than its already fulfilled
    /// quantity')</c>, discarding the edit session. So the request
    /// is replayed against the edit origin: <c>Quantity</c> is never cut (that
    /// would destroy the fulfilled part), <c>EditableQuantity</c> is what is
    /// left and shrinking it is allowed down to <c>Quantity</c>. Sage never
    /// sees a number its own wording would contradict.
    /// </para>
    /// <para>
    /// The position is found by node id, not by the queue's <c>orderLineItems</c>
    /// list. Sage addresses each position once (there is no FUNCTION pair where
    /// both a "change" and a "cancel" node exist for the same position), so the
    /// id is enough, and it keeps this processor independent of the grouping in
    /// <c>GetOrderStatusQueue</c>.
    /// </para>
    /// </summary>
    private async Task<(CalculatedLineItemNode Line, int TargetQuantity)?> ResolveTargetQuantityAsync(
        short shopId,
        string orderId,
        OrderStatusQueue entry,
        IReadOnlyList<CalculatedLineItemNode> calculatedLines) {
        if (string.IsNullOrWhiteSpace(entry.OrderPositionId) || entry.Quantity is null) {
            await RecordPartialCancellationErrorAsync(shopId, orderId, entry.OrderPositionId,
                "Queue entry carries no order position or no quantity.");
            return null;
        }

        // Match on the numeric suffix rather than the full GID: the 2026-04 API
        // serves the legacy integer ids behind a base64 encoding. Stored ids come
        // out of this repository's own `MapLineItems`, which strips what it read
        // the same way, so the suffix is the one thing both ends definitely carry.
        var suffix = NumericSuffix(entry.OrderPositionId);
        var matching = calculatedLines.Where(x => !string.IsNullOrWhiteSpace(x.Id) && NumericSuffix(x.Id) == suffix).ToArray();
        if (matching.Length != 1) {
            await RecordPartialCancellationErrorAsync(shopId, orderId, entry.OrderPositionId,
                $"{matching.Length} of {calculatedLines.Count} editable lines match the stored line item id. " +
                "Exactly one is required.");
            return null;
        }

        var line = matching[0];

        // How many are already gone for good – fulfilled, or cut by the edit
        // session start.
        var alreadyCut = line.Quantity - line.EditableQuantity;
        var targetQuantity = entry.Quantity.Value - alreadyCut;

        if (targetQuantity < 0) {
            // Less left than Sage asks for: clamping at Quantity is what
            // Shopify's own wording prescribes for a fulfilled item, and the
            // drift is reported instead of silently papered over.
            await RecordPartialCancellationErrorAsync(shopId, orderId, entry.OrderPositionId,
                $"Sage asks for {entry.Quantity.Value}, but {alreadyCut} of {line.Quantity} are already " +
                $"fulfilled in Shopify. Reduced to {alreadyCut} instead.");
            return (line, 0);
        }

        return (line, targetQuantity);
    }

    /// <summary>
    /// A partially cancelled order is fully paid for, so committing the edit
    /// leaves Shopify with money for goods that no longer exist.
    /// </summary>
    private async Task RefundOverpaymentAsync(IOrderClient client, short shopId, string orderId, string? note, CancellationToken cancellationToken) {
        var context = await client.GetOrderRefundContextAsync(orderId, cancellationToken);

        // A negative outstanding amount is Shopify's own reading of "paid more
        // than this order is now worth" – the figure the dispute resolution
        // names, not a bill of ours. An outstanding amount is what cancelling
        // or editing down an unpaid order produces, and nothing to refund.
        var overpaid = ParseAmount(context.Order?.TotalOutstandingSet?.ShopMoney?.Amount);
        if (overpaid >= 0) {
            return;
        }

        await RefundAmountAsync(client, shopId, orderId, context,
            -overpaid, decimal.Zero, PartialCancellationModelName, note, cancellationToken);
    }

    private async Task RecordPartialCancellationErrorAsync(short shopId, string orderId, string? orderPositionId, string message) {
        _logger.LogWarning($"Partial cancellation, order '{orderId}': {message}");
        await _processingErrorContext.InsertAsync(new ProcessingError {
            ErpPrimaryKey = orderPositionId ?? orderId,
            ShopifyId = orderId,
            ShopId = shopId,
            ModelName = PartialCancellationModelName,
            ErrorType = ProcessingErrorType.CrudAction,
            OperationType = CrudOperationType.Update,
            Message = message,
            CreatedAt = DateTime.Now
        });
    }

    private async Task DiscardAsync(IEnumerable<OrderStatusQueue> entries, CancellationToken cancellationToken) {
        foreach (var entry in entries) {
            await _orderStatusQueueContext.DeleteAsync(entry, cancellationToken);
        }
    }

    /// <summary>
    /// Position ids differ between sources (GID vs. numeric string), so the
    /// numeric suffix is the most robust comparison key.
    /// </summary>
    private static string NumericSuffix(string gid) {
        var index = gid.LastIndexOf('/');
        return index >= 0 ? gid[(index + 1)..] : gid;
    }

    private static decimal ParseAmount(string? amount) =>
        decimal.TryParse(amount, NumberStyles.Any, CultureInfo.InvariantCulture, out var value)
            ? value
            : decimal.Zero;

    private async Task ProcessFulfillmentsAsync(
        IOrderClient client,
        short shopId,
        OrderStatusQueue[] entries,
        CancellationToken cancellationToken) {
        var fulfillmentEntries = entries.Where(x => x.StatusType == OrderStatusType.Fulfillment);
        foreach (var orderGroup in fulfillmentEntries.GroupBy(x => x.OrderId)) {
            cancellationToken.ThrowIfCancellationRequested();

            try {
                await ProcessOrderFulfillmentsAsync(client, shopId, orderGroup.Key, orderGroup.ToArray(), cancellationToken);
            }
            catch (ShopifyThrottleException exception) {
                _logger.LogWarning(exception,
                    $"Throttled on fulfillments for order '{orderGroup.Key}'; retrying.");
            }
            catch (Exception exception) {
                // One bad order (typically a transient Shopify error) must not poison the
                // queue or abort the whole run: swallowing the error silently kept order 4
                // queued forever while the processor kept re-attempting it.
                _logger.LogError(exception,
                    $"Unable to process fulfillments for order '{orderGroup.Key}'.");
                await KeepOrDeadLetterAsync(orderGroup, shopId, orderGroup.Key, FulfillmentModelName, exception.Message, cancellationToken);
            }
        }
    }

    /// <summary>
    /// A delivery is allocated against what Shopify says is left to fulfil:
    /// each entry asks for a quantity of an order position, the
    /// open fulfillment orders say how much of it is still unfulfilled, and the
    /// two are matched by position – independently of how many entries one
    /// delivery happened to produce.
    /// </summary>
    /// <remarks>
    /// No fulfillment order containing a delivered position is NOT a reason to
    /// discard: with both closed, the goods are already fulfilled – or
    /// were never expected to be, when Shopify carries no fulfillment orders at
    /// all (a cancelled or manually fulfilled order typically has none). The
    /// inventory is present then, the queue entries are stale re-deliveries,
    /// and holding them would only loop forever – which is the exact shape of
    /// the infinite processing loop this change closes.
    /// </remarks>
    private async Task ProcessOrderFulfillmentsAsync(
        IOrderClient client,
        short shopId,
        string orderId,
        OrderStatusQueue[] orderEntries,
        CancellationToken cancellationToken) {
        var fulfillable = await LoadFulfillableLineItemsAsync(client, orderId, cancellationToken);

        foreach (var deliveryGroup in orderEntries.GroupBy(x => x.DeliveryDocId)) {
            cancellationToken.ThrowIfCancellationRequested();
            await ProcessDeliveryAsync(client, shopId, deliveryGroup.ToArray(), fulfillable, cancellationToken);
        }
    }

    /// <summary>
    /// Allocates everything one delivery needs by ORDER POSITION. The
    /// old code allocated per queue entry, so a multi-line Sage document cost
    /// the order one fulfillment per document and left every line after the
    /// first permanently unfulfilled while the processor logged success – and
    /// per-document numbering then minted a distinct Shopify fulfillment per
    /// event instead of collapsing a retransmission into the first one.
    /// </summary>
    private async Task ProcessDeliveryAsync(
        IOrderClient client,
        short shopId,
        OrderStatusQueue[] deliveryEntries,
        FulfillableLineItems fulfillable,
        CancellationToken cancellationToken) {
        if (deliveryEntries.Length is 0) {
            return;
        }

        var fulfillmentGroups = BuildFulfillmentGroups(deliveryEntries, fulfillable);

        if (fulfillmentGroups.Count > 0) {
            await client.CreateFulfillmentAsync(fulfillmentGroups, cancellationToken: cancellationToken);
            await DiscardAsync(deliveryEntries, cancellationToken);
            return;
        }

        // Nothing could be allocated, which happens in three different situations
        // that used to be logged identically:
        //   1. Shopify exposes no fulfillment order at all  -> almost always a missing
        //      `read_merchant_managed_fulfillment_orders` scope (with this app installed
        //      the REST endpoint answers `403 Third-party fulfillment apps need...`,
        //      the GraphQL query above returns an empty list),
        //   2. the delivered positions are unknown to Shopify entirely,
        //   3. everything delivered is already fulfilled.
        // The old warning said "no open fulfillment order", which pointed at the wrong
        // cause for situation 1 and then exited the retry loop without touching the
        // queue entry.
        if (!fulfillable.HasFulfillmentOrders) {
            _logger.LogWarning(
                "Order '{OrderId}' exposes no fulfillment order at all, so delivery '{DeliveryDocId}' " +
                "([{DeliveredPositions}]) cannot be transmitted. The entries stay queued and are retried; " +
                "see the fulfillment order permission warning above.",
                deliveryEntries[0].OrderId,
                deliveryEntries[0].DeliveryDocId,
                Describe(deliveryEntries));
            // Surfaced for the refund team but still retried: Shopify's
            // fulfillment orders only exist AFTER the order is authorised, so a
            // delivery booked in Sage ahead of Shopify's own clock is the normal
            // case, and discarding would lose a fulfillment that the next run
            // could deliver. KeepOrDeadLetterAsync moves it to the dead letter
            // queue once it has been retried often enough.
            await KeepOrDeadLetterAsync(deliveryEntries, shopId, deliveryEntries[0].OrderId, FulfillmentModelName,
                "Shopify exposes no fulfillment order for this order - most likely a missing fulfillment order permission.",
                cancellationToken);
            return;
        }

        var unmatched = deliveryEntries
            .Where(entry => !string.IsNullOrWhiteSpace(entry.OrderPositionId) && !fulfillable.IsKnownLineItem(entry.OrderPositionId!))
            .ToArray();

        if (unmatched.Length is 0) {
            _logger.LogInformation(
                "Nothing outstanding for order '{OrderId}', delivery '{DeliveryDocId}': the delivered positions " +
                "[{DeliveredPositions}] are already fulfilled in Shopify [{AlreadyFulfilled}]. The queue entries are discarded.",
                deliveryEntries[0].OrderId,
                deliveryEntries[0].DeliveryDocId,
                Describe(deliveryEntries),
                fulfillable.DescribeAlreadyFulfilled());
        }
        else {
            _logger.LogWarning(
                "No fulfillment created for order '{OrderId}', delivery '{DeliveryDocId}': the delivered positions " +
                "[{DeliveredPositions}] are unknown to Shopify, which only knows [{KnownLineItems}]. The queue entries are discarded.",
                deliveryEntries[0].OrderId,
                deliveryEntries[0].DeliveryDocId,
                Describe(unmatched),
                fulfillable.DescribeAlreadyFulfilled());
        }

        await DiscardAsync(deliveryEntries, cancellationToken);
    }

    private async Task DiscardAsync(OrderStatusQueue[] deliveryEntries, CancellationToken cancellationToken) {
        foreach (var entry in deliveryEntries) {
            await _orderStatusQueueContext.DeleteAsync(entry, cancellationToken);
        }
    }

    private static string Describe(OrderStatusQueue[] deliveryEntries) =>
        string.Join(", ", deliveryEntries.Select(entry => $"{entry.OrderPositionId}={entry.Quantity}"));

    /// <summary>
    /// One row per line of a fulfillment order that is still open. A line carrying
    /// no id on either end is skipped and cannot be allocated against.
    /// </summary>
    private async Task<FulfillableLineItems> LoadFulfillableLineItemsAsync(
        IOrderClient client,
        string orderId,
        CancellationToken cancellationToken) {
        var fulfillmentOrders = (await client.GetFulfillmentOrdersAsync(orderId, cancellationToken)).Order?.FulfillmentOrders?.Nodes ?? [];

        if (fulfillmentOrders.Count is 0) {
            _logger.LogWarning(
                "Shopify returned no fulfillment orders for order '{OrderId}'. If the order is unfulfilled in the " +
                "Shopify admin, the access token is most likely missing 'read_merchant_managed_fulfillment_orders' " +
                "(or the assigned/third-party equivalent) - Shopify filters the list empty instead of reporting an error.",
                orderId);

            return new FulfillableLineItems(false, new List<FulfillableLineItem>(), new Dictionary<string, int>());
        }

        var items = fulfillmentOrders
            .Where(fo => fo.Id is not null && fo.Status is { } status && OpenFulfillmentOrderStates.Contains(status))
            .SelectMany(fo => fo.LineItems?.Nodes ?? [], (fo, lineItem) => (FulfillmentOrder: fo, LineItem: lineItem))
            .Where(x => x.LineItem.Id is not null && x.LineItem.LineItem?.Id is not null && x.LineItem.RemainingQuantity > 0)
            .Select(x => new FulfillableLineItem(x.FulfillmentOrder.Id!, x.LineItem.Id!, x.LineItem.LineItem!.Id!, x.LineItem.RemainingQuantity))
            .ToList();

        return new FulfillableLineItems(true, items, BuildAlreadyFulfilled(fulfillmentOrders));
    }

    /// <summary>
    /// Delivered quantity per order position: all fulfillment order lines except
    /// the cancelled ones. FULFILLED/PARTIALLY_FULFILLED lines carry
    /// remainingQuantity 0, so neither statuses nor totals alone are reliable –
    /// the remainder must be compared against what already went out.
    /// </summary>
    private static Dictionary<string, int> BuildAlreadyFulfilled(List<FulfillmentOrderNode> fulfillmentOrders) {
        var alreadyFulfilled = new Dictionary<string, int>(StringComparer.Ordinal);

        foreach (var lineItem in fulfillmentOrders
            .Where(fo => !CancelledFulfillmentOrderState.Equals(fo.Status, StringComparison.OrdinalIgnoreCase))
            .SelectMany(fo => fo.LineItems?.Nodes ?? [])
            .Where(lineItem => lineItem.LineItem?.Id is not null)) {
            var orderLineItemId = lineItem.LineItem!.Id!;
            var delivered = Math.Max(0, lineItem.TotalQuantity - lineItem.RemainingQuantity);
            alreadyFulfilled[orderLineItemId] = alreadyFulfilled.GetValueOrDefault(orderLineItemId) + delivered;
        }

        return alreadyFulfilled;
    }

    /// <summary>
    /// Every (entry → allocation) pair, flattened before grouping, so that
    /// entries sharing a fulfillment order merge into ONE fulfillment but
    /// entries spread over several keep that shape as well. Nothing is invented
    /// more than that: the delivery document is exactly what Sage sent, and
    /// minting one fulfillment per order position regardless of the document
    /// produced the opposite bug – every event a new number, so a retransmitted
    /// document was never collapsed.
    /// </summary>
    private static List<FulfillmentOrderGroupInput> BuildFulfillmentGroups(OrderStatusQueue[] deliveryEntries, FulfillableLineItems fulfillable) =>
        deliveryEntries
            .SelectMany(entry => AllocateEntry(entry, fulfillable))
            .GroupBy(allocation => allocation.FulfillmentOrderId)
            .Select(group => new FulfillmentOrderGroupInput(
                group.Key,
                group.Select(allocation => new FulfillmentLineItemInput(
                    allocation.FulfillmentOrderLineItemId,
                    allocation.Quantity)).ToList()))
            .ToList();

    private static IEnumerable<LineItemAllocation> AllocateEntry(OrderStatusQueue entry, FulfillableLineItems fulfillable) {
        if (string.IsNullOrWhiteSpace(entry.OrderPositionId)) {
            // A delivery without a position identifies nothing to fulfil.
            yield break;
        }

        var requested = entry.Quantity.GetValueOrDefault();
        if (requested <= 0) {
            yield break;
        }

        // Shopify's legacy `fulfill()` rejected a fulfilment quantity above what
        // was left, and a retransmitted document re-delivers full quantities –
        // every line of which Shopify already knows about. The entry now names
        // what is still outstanding, and nothing happens when there is none.
        var outstanding = requested - fulfillable.GetAlreadyFulfilled(entry.OrderPositionId);
        if (outstanding <= 0) {
            yield break;
        }

        foreach (var remaining in fulfillable.Items.Where(x => x.OrderLineItemId == entry.OrderPositionId)) {
            if (outstanding <= 0) {
                break;
            }

            var quantity = Math.Min(outstanding, remaining.Remaining);
            if (quantity <= 0) {
                continue;
            }

            remaining.Consume(quantity);
            outstanding -= quantity;

            yield return new LineItemAllocation(remaining.FulfillmentOrderId, remaining.FulfillmentOrderLineItemId, quantity);
        }
    }

    private sealed record FulfillableLineItems(
        bool HasFulfillmentOrders,
        List<FulfillableLineItem> Items,
        IReadOnlyDictionary<string, int> AlreadyFulfilled) {
        public int GetAlreadyFulfilled(string orderLineItemId) => AlreadyFulfilled.GetValueOrDefault(orderLineItemId);

        public bool IsKnownLineItem(string orderLineItemId) => AlreadyFulfilled.ContainsKey(orderLineItemId);

        public string DescribeAlreadyFulfilled() =>
            string.Join(", ", AlreadyFulfilled.Select(entry => $"{entry.Key}={entry.Value}"));
    }

    private sealed class FulfillableLineItem {
        public FulfillableLineItem(string fulfillmentOrderId, string fulfillmentOrderLineItemId, string orderLineItemId, int remaining) {
            FulfillmentOrderId = fulfillmentOrderId;
            FulfillmentOrderLineItemId = fulfillmentOrderLineItemId;
            OrderLineItemId = orderLineItemId;
            Remaining = remaining;
        }

        public string FulfillmentOrderId { get; }

        public string FulfillmentOrderLineItemId { get; }

        public string OrderLineItemId { get; }

        public int Remaining { get; private set; }

        public void Consume(int quantity) => Remaining -= quantity;
    }

    private readonly record struct LineItemAllocation(string FulfillmentOrderId, string FulfillmentOrderLineItemId, int Quantity);
}
