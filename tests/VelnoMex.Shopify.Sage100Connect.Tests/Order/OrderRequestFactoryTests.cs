using System.Text.Json;
using Microsoft.Extensions.Logging.Abstractions;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Order;
using VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Factory;
using VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Payment;
using VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Validation;

namespace VelnoMex.Shopify.Sage100Connect.Tests.Order;

/// <summary>020's mapping of a shop order into the order request, with the order-total validator it runs.</summary>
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

    private static OrderNode Read(string json) => JsonSerializer.Deserialize<OrderNode>(json, new JsonSerializerOptions(JsonSerializerDefaults.Web))!;

    private static OrderRequestFactory NewFactory() => new(
        new Lazy<PaymentReferenceResolver>(() => new PaymentReferenceResolver(NullLogger<PaymentReferenceResolver>.Instance)),
        new Lazy<OrderTotalValidator>(() => new OrderTotalValidator(NullLogger<OrderTotalValidator>.Instance)));

    [Fact]
    public void Shop_order_becomes_a_request_with_positions_discount_shipping_and_payment()
    {
        var request = NewFactory().CreateOrderRequest(1, Read(ShopOrder), OrderTranslationResolver.Empty);

        var position = Assert.Single(request.Positions);
        Assert.Equal(("gid://shopify/ProductVariant/3", 2, 59.50m, 119.00m), (position.VariantId, position.Quantity, position.UnitPrice, position.TotalAmount));
        var discount = Assert.Single(request.Discounts);
        Assert.Equal(("SPRING", 19.00m, 119.00m), (discount.Label, discount.Value, discount.Basis));
        Assert.Equal((5.95m, 5.00m, 0.19m), (request.ShippingCosts.GrossAmount, request.ShippingCosts.NetAmount, request.ShippingCosts.TaxRate));
        Assert.Equal(("paypal", "DHL", "DE", true), (request.PaymentCondition, request.DispatchTypeLabel, request.ShippingAddress.CountryCode, request.IsGrossPrice));
        Assert.Equal(("gid://shopify/Customer/4", "a@example.org"), (request.Customer.CustomerId, request.Customer.Email));
    }

    [Fact]
    public void Order_whose_total_is_not_explained_by_its_lines_is_refused()
    {
        var order = Read(ShopOrder.Replace("\"105.95\" } },\n  \"customer\"", "\"110.95\" } },\n  \"customer\""));

        Assert.Throws<OrderTotalMismatchException>(() => NewFactory().CreateOrderRequest(1, order, OrderTranslationResolver.Empty));
    }
}
