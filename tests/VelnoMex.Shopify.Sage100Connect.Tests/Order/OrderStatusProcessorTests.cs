/*
 * Runs OrderStatusProcessor for shop 1 against a faked order client and a faked status queue, and
 * checks which shop calls each kind of queue entry causes. In the first test the refund options
 * fake is left bare, so a payment marks the order paid, a cancellation cancels it without refund,
 * and a credit makes no call. All three entries still leave the queue. The second test turns on
 * refund on cancellation and checks that a credit for the order cancelled in the same run is not
 * refunded again but is still removed.
 */
using Microsoft.Extensions.Logging.Abstractions;
using NSubstitute;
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
        var client = Substitute.For<IOrderClient>();
        var factory = Substitute.For<IGraphQLClientFactory>();
        factory.GetOrderClient(1).Returns(client);
        OrderStatusQueue[] entries =
        [
            new() { ShopId = 1, OrderId = "gid://shopify/Order/1", StatusType = OrderStatusType.Payment },
            new() { ShopId = 1, OrderId = "gid://shopify/Order/2", StatusType = OrderStatusType.Cancellation, Reason = "Kundenwunsch" },
            new() { ShopId = 1, OrderId = "gid://shopify/Order/3", StatusType = OrderStatusType.Credit, RefundAmount = 5m }
        ];
        var queue = Substitute.For<IOrderStatusQueueContext>();
        queue.GetByShopIdAsync(1).Returns(entries);
        // A bare fake returns a completed task holding false for GetCancelRefundAsync, so refunds
        // stay off in this test.
        var options = Substitute.For<IOrderStatusOptions>();

        await new OrderStatusProcessor(NullLogger<OrderStatusProcessor>.Instance, factory, queue, Substitute.For<IProcessingErrorContext>(), options).RunAsync(1, CancellationToken.None);

        await client.Received(1).MarkOrderAsPaidAsync("gid://shopify/Order/1", Arg.Any<CancellationToken>());
        // The third argument is false here, so the order is cancelled without a refund, and the
        // entry's reason is passed through.
        await client.Received(1).CancelOrderAsync("gid://shopify/Order/2", Arg.Any<string>(), false, false, false, "Kundenwunsch", Arg.Any<CancellationToken>());
        // Exactly two calls on the client mean the credit entry made none.
        Assert.Equal(2, client.ReceivedCalls().Count());
        // Every entry, including the dropped credit, is deleted once, in the order the queue
        // returned them.
        Assert.Equal(entries, queue.ReceivedCalls().Where(call => call.GetMethodInfo().Name == nameof(IOrderStatusQueueContext.DeleteAsync)).Select(call => call.GetArguments()[0]));
    }

    [Fact]
    public async Task Credit_for_an_order_cancelled_with_refund_in_the_same_run_is_not_refunded_again_and_leaves_the_queue()
    {
        var client = Substitute.For<IOrderClient>();
        var factory = Substitute.For<IGraphQLClientFactory>();
        factory.GetOrderClient(1).Returns(client);
        var credit = new OrderStatusQueue { ShopId = 1, OrderId = "gid://shopify/Order/2", StatusType = OrderStatusType.Credit, RefundAmount = 5m, Reason = "GS-7" };
        var queue = Substitute.For<IOrderStatusQueueContext>();
        queue.GetByShopIdAsync(1).Returns([new() { ShopId = 1, OrderId = "gid://shopify/Order/2", StatusType = OrderStatusType.Cancellation, Reason = "Kundenwunsch" }, credit]);
        var options = Substitute.For<IOrderStatusOptions>();
        // Turns on refund with cancellation for shop 1.
        options.GetCancelRefundAsync(1, Arg.Any<CancellationToken>()).Returns(true);

        await new OrderStatusProcessor(NullLogger<OrderStatusProcessor>.Instance, factory, queue, Substitute.For<IProcessingErrorContext>(), options).RunAsync(1, CancellationToken.None);

        // The third argument is now true, so this cancellation carries the refund.
        await client.Received(1).CancelOrderAsync("gid://shopify/Order/2", Arg.Any<string>(), true, false, false, "Kundenwunsch", Arg.Any<CancellationToken>());
        // The credit's 5.00 is not refunded a second time.
        await client.DidNotReceiveWithAnyArgs().CreateRefundAsync(default!, default!, default, default, default, default!, default);
        // The credit is still deleted, so a later run does not pick it up again.
        await queue.Received(1).DeleteAsync(credit, Arg.Any<CancellationToken>());
    }
}
