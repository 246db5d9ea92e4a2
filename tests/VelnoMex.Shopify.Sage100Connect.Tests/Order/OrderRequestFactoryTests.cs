/*
 * Checks how the order request factory maps one shop order, given as inline JSON, into an order
 * request. It covers line positions, the code discount, shipping split into gross and net,
 * payment, and customer data. It also covers a guest order with no customer and an order whose
 * total its lines do not add up to. The last test registers the real core and order-processing
 * services with NSubstitute fakes for the shop client, the SData client, the shop list and the
 * error store. It then runs a manual "OrderImport" job and checks that the request is posted and
 * that the ERP's refusal message is stored as an import error. Each test parses ShopOrder through
 * Read and gets a fresh factory from NewFactory, so no state is shared between tests.
 */
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using NSubstitute;
using Sage100Connect.OrderService.SData.Sdk.Contracts;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model.Jobs;
using VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Order;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.OrderService.Processing;
using VelnoMex.Shopify.Sage100Connect.OrderService.SData.Standard.Sdk.Models;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Jobs;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Order;
using VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Factory;
using VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Payment;
using VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Validation;

namespace VelnoMex.Shopify.Sage100Connect.Tests.Order;

/// <summary>020's mapping of a shop order into the order request, with the order-total validator it runs, and the import that posts it.</summary>
public class OrderRequestFactoryTests
{
    // Taxes included: 2 x 59.50 less a 19.00 code discount, plus 5.95 shipping, 105.95 paid through PayPal.
    private const string ShopOrder = """
        {
          "id": "gid://shopify/Order/9", "name": "#1009", "currencyCode": "EUR", "customerLocale": "de-DE",
          "taxesIncluded": true, "paymentGatewayNames": ["paypal"],
          "currentTotalTaxSet": { "shopMoney": { "amount": "16.92" } },
          "currentTotalPriceSet": { "shopMoney": { "amount": "105.95" } },
          "customer": { "id": "gid://shopify/Customer/4", "defaultEmailAddress": { "emailAddress": "a@example.org" } },
          "billingAddress": { "firstName": "Ada", "lastName": "Lovelace", "address1": "Hauptstr. 1", "zip": "10115", "city": "Berlin", "countryCodeV2": "DE" },
          "shippingAddress": { "firstName": "Ada", "lastName": "Lovelace", "address1": "Hauptstr. 1", "zip": "10115", "city": "Berlin", "countryCodeV2": "DE" },
          "transactions": [ { "id": "gid://shopify/OrderTransaction/5", "kind": "SALE", "status": "SUCCESS", "gateway": "paypal", "amountSet": { "shopMoney": { "amount": "105.95" } } } ],
          "lineItems": { "nodes": [ {
            "id": "gid://shopify/LineItem/1", "name": "Shirt", "sku": "S-1", "quantity": 2, "taxable": true,
            "product": { "id": "gid://shopify/Product/2" }, "variant": { "id": "gid://shopify/ProductVariant/3", "price": "59.50" },
            "originalUnitPriceSet": { "shopMoney": { "amount": "59.50" } }, "originalTotalSet": { "shopMoney": { "amount": "119.00" } },
            "discountAllocations": [ { "allocatedAmountSet": { "shopMoney": { "amount": "19.00" } }, "discountApplication": { "targetType": "LINE_ITEM", "code": "SPRING" } } ],
            "taxLines": [ { "rate": 0.19, "priceSet": { "shopMoney": { "amount": "15.97" } } } ] } ] },
          "shippingLines": { "nodes": [ {
            "title": "DHL", "originalPriceSet": { "shopMoney": { "amount": "5.95" } }, "currentDiscountedPriceSet": { "shopMoney": { "amount": "5.95" } },
            "taxLines": [ { "rate": 0.19, "priceSet": { "shopMoney": { "amount": "0.95" } } } ] } ] }
        }
        """;

    /// <summary>
    /// Web defaults match the camelCase JSON keys to the model's properties without regard to case;
    /// the null-forgiving operator relies on the JSON never being the literal null.
    /// </summary>
    private static OrderNode Read(string json) => JsonSerializer.Deserialize<OrderNode>(json, new JsonSerializerOptions(JsonSerializerDefaults.Web))!;

    /// <summary>
    /// Both collaborators are real and are wrapped in Lazy with null loggers, so the mismatch test
    /// runs the actual total validation rather than a fake.
    /// </summary>
    private static OrderRequestFactory NewFactory() => new(
        new Lazy<PaymentReferenceResolver>(() => new PaymentReferenceResolver(NullLogger<PaymentReferenceResolver>.Instance)),
        new Lazy<OrderTotalValidator>(() => new OrderTotalValidator(NullLogger<OrderTotalValidator>.Instance)));

    [Fact]
    public void Shop_order_becomes_a_request_with_positions_discount_shipping_and_payment()
    {
        // Shop id 1 and an empty translation resolver, so no labels are translated.
        var request = NewFactory().CreateOrderRequest(1, Read(ShopOrder), OrderTranslationResolver.Empty);

        var position = Assert.Single(request.Positions);
        // One tuple compares all four values in one assert; the total is the undiscounted 2 x
        // 59.50 = 119.00, and the discount is kept separate.
        Assert.Equal(("gid://shopify/ProductVariant/3", 2, 59.50m, 119.00m), (position.VariantId, position.Quantity, position.UnitPrice, position.TotalAmount));
        var discount = Assert.Single(request.Discounts);
        // The discount basis is the undiscounted line total of 119.00, not the price after the
        // 19.00 is taken off.
        Assert.Equal(("SPRING", 19.00m, 119.00m), (discount.Label, discount.Value, discount.Basis));
        // Shipping tax is included, so net = 5.95 / 1.19 = 5.00, and the 0.95 tax line is the
        // difference.
        Assert.Equal((5.95m, 5.00m, 0.19m), (request.ShippingCosts.GrossAmount, request.ShippingCosts.NetAmount, request.ShippingCosts.TaxRate));
        // The gross-price flag follows taxesIncluded, the payment condition follows the gateway
        // name, and the dispatch label follows the shipping line's title.
        Assert.Equal(("paypal", "DHL", "DE", true), (request.PaymentCondition, request.DispatchTypeLabel, request.ShippingAddress.CountryCode, request.IsGrossPrice));
        Assert.Equal(("gid://shopify/Customer/4", "a@example.org"), (request.Customer.CustomerId, request.Customer.Email));
    }

    [Fact]
    public void Guest_order_without_a_customer_becomes_a_request_without_customer_id_and_email_and_keeps_the_address()
    {
        // The raw string drops its eight-space indent, so the match needs the remaining two spaces
        // and the newline to remove the whole customer entry.
        var order = Read(ShopOrder.Replace("  \"customer\": { \"id\": \"gid://shopify/Customer/4\", \"defaultEmailAddress\": { \"emailAddress\": \"a@example.org\" } },\n", ""));
        // Guards the Replace above: if the text did not match, the customer would still be present
        // and the test would fail here rather than pass for the wrong reason.
        Assert.Null(order.Customer);

        var request = NewFactory().CreateOrderRequest(1, order, OrderTranslationResolver.Empty);

        Assert.Null(request.Customer.CustomerId);
        Assert.Null(request.Customer.Email);
        // The address still comes from the order's addresses, even with no customer object.
        Assert.Equal(("Lovelace", "Hauptstr. 1", "10115", "Berlin"), (request.Customer.Address.LastName, request.Customer.Address.Street, request.Customer.Address.PostalCode, request.Customer.Address.City));
    }

    [Fact]
    public void Order_whose_total_is_not_explained_by_its_lines_is_refused()
    {
        // Only the current total price is changed, because the match includes the following
        // customer key; the transaction keeps 105.95. The lines give 119.00 - 19.00 + 5.95 =
        // 105.95, which leaves 5.00 of the new 110.95 unexplained.
        var order = Read(ShopOrder.Replace("\"105.95\" } },\n  \"customer\"", "\"110.95\" } },\n  \"customer\""));

        // The validator throws instead of the factory returning a request.
        Assert.Throws<OrderTotalMismatchException>(() => NewFactory().CreateOrderRequest(1, order, OrderTranslationResolver.Empty));
    }

    [Fact]
    public async Task Manual_import_posts_the_shop_order_and_records_its_refusal_as_an_import_error()
    {
        var orders = Substitute.For<IOrderClient>();
        // The count reports one order, and a single page holds it.
        orders.GetOrderCountAsync(default!, default).ReturnsForAnyArgs(new OrderCountDto { OrdersCount = new() { Count = 1 } });
        orders.GetImportOrdersAsync(default!, default, default, default).ReturnsForAnyArgs(new OrderExportDto { Orders = new() { Edges = [new() { Node = Read(ShopOrder) }], PageInfo = new() } });
        var shopClients = Substitute.For<IGraphQLClientFactory>();
        // The fakes are wired for shop 1 only, which matches the shop id set below.
        shopClients.GetOrderClient(1).Returns(orders);
        var sdata = Substitute.For<ISDataClient>();
        // The same request instance is returned by the create call and expected by the execute
        // call, which ties the two stubs together.
        var post = new ExecuteMethodRequest();
        sdata.CreateExecuteMethodRequestAsync<OrderRequest>(default!, default!, default!, default, default!, default!, default!).ReturnsForAnyArgs(post);
        // The ERP answers with a refusal message, not an exception.
        sdata.ExecuteMethodAsync<OrderResult>(post).Returns(new OrderResult { Message = "Kunde gesperrt" });
        var sdataClients = Substitute.For<ISDataClientFactory>();
        sdataClients.CreateSDataClient(1).Returns(sdata);
        var shop = Substitute.For<IShop>();
        // Property values set on an NSubstitute interface fake are kept and read back.
        shop.ShopId = 1;
        var shops = Substitute.For<IShopContext>();
        shops.GetShopsAsync().Returns([shop]);
        var errors = Substitute.For<IOrderImportErrorContext>();
        // The real handler comes from AddCoreServices and AddOrderServiceProcessing; the remaining
        // contexts are bare fakes that return default values.
        var services = new ServiceCollection().AddLogging().AddCoreServices().AddOrderServiceProcessing()
            .AddSingleton(shopClients).AddSingleton(sdataClients).AddSingleton(shops).AddSingleton(errors)
            .AddSingleton(Substitute.For<IConfigSettingsContext>()).AddSingleton(Substitute.For<IOrderTranslationContext>())
            .AddSingleton(Substitute.For<IMediumOfPaymentGatewayContext>()).AddSingleton(Substitute.For<IProcessingErrorContext>());

        var result = await services.BuildServiceProvider().GetRequiredService<IManualJobHandler>().ExecuteAsync(new ManualJobRow { JobKind = "OrderImport" }, CancellationToken.None);

        // The job still counts as a success even though the ERP refused the order; the refusal is
        // recorded rather than thrown.
        Assert.True(result.IsSuccess);
        // The post goes to method "CreateOrder" of "OrderService" and carries the order id and the
        // variant of its single position.
        await sdata.Received(1).CreateExecuteMethodRequestAsync("OrderService", Arg.Any<string>(), Arg.Any<string>(), 1, Arg.Any<string>(), "CreateOrder",
            Arg.Is<OrderRequest>(x => x.OrderId == "gid://shopify/Order/9" && x.Positions.Single().VariantId == "gid://shopify/ProductVariant/3"));
        // The refusal message lands in FailedStep, keyed by shop and shop order id.
        await errors.Received(1).RecordAsync(Arg.Is<OrderImportError>(x => x.ShopId == 1 && x.ShopifyOrderId == "gid://shopify/Order/9" && x.FailedStep == "Kunde gesperrt"));
        // No tags are written back to the shop order after a refusal.
        await orders.DidNotReceiveWithAnyArgs().AddOrderTagsAsync(default!, default!, default);
    }
}
