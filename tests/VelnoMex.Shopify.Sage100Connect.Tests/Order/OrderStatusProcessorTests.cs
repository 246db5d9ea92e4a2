using Microsoft.Extensions.Logging.Abstractions;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.OrderStatus;
using VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Configuration;
using VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Processors;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;

namespace VelnoMex.Shopify.Sage100Connect.Tests.Order;

/// <summary>020's status sync: what each kind of queue entry does in the shop.</summary>
public class OrderStatusProcessorTests
{
    [Fact]
    public async Task Payment_marks_paid_cancellation_cancels_without_refund_and_a_credit_is_dropped_while_refunds_are_off()
    {
        var (client, clientCalls) = Fake<IOrderClient>.Create();
        var (factory, _) = Fake<IGraphQLClientFactory>.Create((method, _) => method == nameof(IGraphQLClientFactory.GetOrderClient) ? client : null);
        OrderStatusQueue[] entries =
        [
            new() { ShopId = 1, OrderId = "gid://shopify/Order/1", StatusType = OrderStatusType.Payment },
            new() { ShopId = 1, OrderId = "gid://shopify/Order/2", StatusType = OrderStatusType.Cancellation, Reason = "Kundenwunsch" },
            new() { ShopId = 1, OrderId = "gid://shopify/Order/3", StatusType = OrderStatusType.Credit, RefundAmount = 5m }
        ];
        var (queue, queueCalls) = Fake<IOrderStatusQueueContext>.Create((method, _) => method == nameof(IOrderStatusQueueContext.GetByShopIdAsync) ? entries : null);
        var (options, _) = Fake<IOrderStatusOptions>.Create((_, _) => false);
        var (errors, _) = Fake<IProcessingErrorContext>.Create();

        await new OrderStatusProcessor(NullLogger<OrderStatusProcessor>.Instance, factory, queue, errors, options).RunAsync(1, CancellationToken.None);

        Assert.Equal(
            [(nameof(IOrderClient.MarkOrderAsPaidAsync), "gid://shopify/Order/1"), (nameof(IOrderClient.CancelOrderAsync), "gid://shopify/Order/2")],
            clientCalls.Calls.Select(call => (call.Method, (string)call.Arguments[0]!)));
        Assert.Equal([false, "Kundenwunsch"], [clientCalls.Calls[1].Arguments[2], clientCalls.Calls[1].Arguments[5]]);
        Assert.Equal(entries, queueCalls.Calls.Where(call => call.Method == "DeleteAsync").Select(call => call.Arguments[0]));
    }
}
