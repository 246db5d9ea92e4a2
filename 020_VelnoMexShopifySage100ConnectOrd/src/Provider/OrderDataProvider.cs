using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Order;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Metafields;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Search;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Provider;

internal class OrderDataProvider
{
    private readonly IGraphQLClientFactory _orderClientFactory;
    private readonly IOrderAdditionalFieldContext? _additionalFieldContext;

    public OrderDataProvider(IGraphQLClientFactory orderClientFactory, IOrderAdditionalFieldContext? additionalFieldContext = null)
    {
        _orderClientFactory = orderClientFactory;
        _additionalFieldContext = additionalFieldContext;
    }

    /// <summary>
    /// Reads which metafields are configured to travel with orders and customers.
    ///
    /// Without a context or with an empty selection no extra fields are queried, so a shop
    /// without metafield configuration costs Shopify nothing extra.
    /// </summary>
    private async Task<OrderMetafieldSelection> GetMetafieldSelectionAsync(short shopId)
    {
        if (_additionalFieldContext is null)
        {
            return OrderMetafieldSelection.None;
        }

        var orderKeys = await _additionalFieldContext.GetMetafieldKeysAsync(shopId, "OrderMetafield");
        var customerKeys = await _additionalFieldContext.GetMetafieldKeysAsync(shopId, "CustomerMetafield");

        return new OrderMetafieldSelection(orderKeys!, customerKeys!);
    }

    public async Task MarkOrderAsImportedAsync(short shopId, string orderId, CancellationToken cancellationToken)
    {
        var orderClient = _orderClientFactory.GetOrderClient(shopId);

        await orderClient.AddOrderTagsAsync(orderId, ["ERP-Imported"], cancellationToken);
    }

    public async Task<long> GetOrderCountAsync(short shopId, OrderImportCriteria criteria, CancellationToken cancellationToken)
    {
        var orderClient = _orderClientFactory.GetOrderClient(shopId);

        var ordersCount = await orderClient.GetOrderCountAsync(criteria, cancellationToken);

        return ordersCount.OrdersCount.Count;
    }

    /// <summary>
    /// Stores the Sage numbers the ERP generated into the Shopify order metafields under
    /// the sage / customer_number and sage / document_number metafields.
    ///
    /// Both values are optional. An empty value is skipped rather than written as empty,
    /// which would otherwise clear a value the shop already holds.
    /// </summary>
    public async Task WriteErpNumbersAsync(
        short shopId,
        string orderId,
        string? customerNumber,
        string? documentNumber,
        CancellationToken cancellationToken)
    {
        var metaFields = new List<MetaFieldInput>(2);

        if (!string.IsNullOrWhiteSpace(customerNumber))
        {
            metaFields.Add(new MetaFieldInput("sage", "customer_number", "single_line_text_field", customerNumber!.Trim()));
        }

        if (!string.IsNullOrWhiteSpace(documentNumber))
        {
            metaFields.Add(new MetaFieldInput("sage", "document_number", "single_line_text_field", documentNumber!.Trim()));
        }

        if (metaFields.Count == 0)
        {
            return;
        }

        var metaFieldClient = _orderClientFactory.GetMetaFieldClient(shopId);

        await metaFieldClient.SetMetaFieldsAsync(orderId, metaFields, cancellationToken);
    }

    public async Task<OrderImportBatch> GetImportOrdersAsync(short shopId, OrderImportCriteria criteria, CancellationToken cancellationToken)
    {
        var orderClient = _orderClientFactory.GetOrderClient(shopId);

        var metafieldSelection = await GetMetafieldSelectionAsync(shopId);

        var known = new HashSet<string>(StringComparer.Ordinal);

        var (allOrders, deferredCount) = await LoadAllPagesAsync(
            orderClient,
            criteria,
            shopId,
            order =>
            {
                known.Add(order.Id);
                return true;
            },
            metafieldSelection,
            cancellationToken);

        // With a fulfillment status filter, gift-card-only orders are loaded in a second
        // pass without that filter; the known ids keep both passes free of duplicates.
        if (string.IsNullOrWhiteSpace(criteria.FulfillmentStatus))
        {
            return new OrderImportBatch(allOrders.ToArray(), deferredCount, MetafieldArrivalCheck.Evaluate(metafieldSelection, allOrders));
        }

        var (giftCardOrders, giftCardDeferredCount) = await LoadAllPagesAsync(
            orderClient,
            criteria.WithoutFulfillmentStatus(),
            shopId,
            order => IsGiftCardOnlyOrder(order) && known.Add(order.Id),
            metafieldSelection,
            cancellationToken);

        allOrders.AddRange(giftCardOrders);

        return new OrderImportBatch(allOrders.ToArray(), deferredCount + giftCardDeferredCount, MetafieldArrivalCheck.Evaluate(metafieldSelection, allOrders));
    }

    private static bool IsGiftCardOnlyOrder(OrderNode order)
    {
        var lineItems = order.LineItems?.Nodes;

        if (lineItems is null || lineItems.Count == 0)
        {
            return false;
        }

        return lineItems.All(lineItem => lineItem.IsGiftCard);
    }

    /// <summary>
    /// Pages through the full import query with the given
    /// criteria. Applies the pause buffer at collection time and an optional
    /// predicate, and returns how many orders were deferred by the buffer.
    /// </summary>
    // ValueTuple instead of a named result type: nothing outside this call site reads it,
    // so the type would cost more than it explains.
    private async Task<(List<OrderNode> Orders, int DeferredCount)> LoadAllPagesAsync(
        IOrderClient client,
        OrderImportCriteria criteria,
        short shopId,
        Func<OrderNode, bool>? keep,
        OrderMetafieldSelection metafieldSelection,
        CancellationToken cancellationToken)
    {
        var allOrders = new List<OrderNode>();
        var deferredCount = 0;

        var (orders, cursor) = await GetOrdersAsync(client, criteria, null, metafieldSelection, cancellationToken);

        deferredCount += CollectOrders(criteria, Filter(orders, keep), allOrders);

        while (!string.IsNullOrWhiteSpace(cursor))
        {
            cancellationToken.ThrowIfCancellationRequested();

            var previousCursor = cursor;

            (orders, cursor) = await GetOrdersAsync(client, criteria, previousCursor, metafieldSelection, cancellationToken);

            // If the same cursor comes back, paging is not advancing and this loop would
            // never end on its own.
            if (string.Equals(cursor, previousCursor, StringComparison.Ordinal))
            {
                throw new InvalidOperationException(
                    $"The order import of shop {shopId} received the same page cursor twice " +
                    $"('{previousCursor}'). Paging is not advancing, so the loop was stopped instead of " +
                    "querying the shop forever. Check that the paging variable the client sends is the one the query document declares.");
            }

            deferredCount += CollectOrders(criteria, Filter(orders, keep), allOrders);
        }

        return (allOrders, deferredCount);
    }

    private static OrderNode[] Filter(OrderNode[] orders, Func<OrderNode, bool>? keep)
    {
        return keep is null
            ? orders
            : orders.Where(keep).ToArray();
    }

    private static int CollectOrders(OrderImportCriteria criteria, OrderNode[] orders, List<OrderNode> target)
    {
        var deferredCount = 0;

        foreach (var order in orders)
        {
            if (criteria.IsCreatedEarlyEnough(order.CreatedAt))
            {
                target.Add(order);
            }
            else
            {
                deferredCount++;
            }
        }

        return deferredCount;
    }

    private async Task<(OrderNode[] Items, string? EndCursor)> GetOrdersAsync(
        IOrderClient orderClient,
        OrderImportCriteria criteria,
        string? cursor,
        OrderMetafieldSelection metafieldSelection,
        CancellationToken cancellationToken)
    {
        var orders = await orderClient.GetImportOrdersAsync(criteria, 10, cursor, cancellationToken, metafieldSelection);

        var edges = orders.Orders.Edges;
        if (edges is null || edges.IsNullOrEmpty())
        {
            return (Array.Empty<OrderNode>(), null);
        }

        var endCursor = orders.Orders.PageInfo.EndCursor;
        var isNextPageAvailable = orders.Orders.PageInfo.HasNextPage;

        return (edges.Select(x => x.Node).ToArray(), isNextPageAvailable ? endCursor : null);
    }
}
