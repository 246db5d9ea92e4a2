/*
 * Drives the typed clients from IGraphQLClientFactory against the local shop listener and checks
 * both sides of each call. On the request side it checks the path, token, query text and
 * variables; on the reply side, how the canned reply is read into the model classes. Clients are
 * created for shop id 1, and the listener records each request so tests can inspect them by
 * position. The last two tests cover the staged-upload path for bulk mutations and how user
 * errors, throttling and HTTP failures become exceptions.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Exceptions;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Location;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.PriceList;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Exceptions;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Metafields;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Search;
using Microsoft.Extensions.DependencyInjection;

namespace VelnoMex.Shopify.Sage100Connect.Tests.ShopClient;

public class ShopClientTests
{
    /// <summary>
    /// Resolves the factory from services built by the listener, so every client sends its requests
    /// to the listener.
    /// </summary>
    private static IGraphQLClientFactory Factory(ShopListener shop) => shop.Services().GetRequiredService<IGraphQLClientFactory>();

    [Fact]
    public async Task Order_import_page_is_sent_with_token_and_variables_and_read_into_the_order_classes()
    {
        // One page holding a single order with the nested parts the import reads: metafields,
        // customer, transactions, line items with tax lines and a bundle group, plus page info.
        using var shop = new ShopListener("""
            {"data":{"orders":{"edges":[{"cursor":"c1","node":{"id":"gid://shopify/Order/1","name":"#1001","createdAt":"2026-05-01T10:00:00Z",
              "customerLocale":"de-DE","taxesIncluded":true,"tags":["web"],"paymentGatewayNames":["paypal"],
              "metafields":{"nodes":[{"namespace":"erp","key":"cost_center","value":"4711","type":"single_line_text_field"}]},
              "customer":{"id":"gid://shopify/Customer/7","defaultEmailAddress":{"emailAddress":"a@b.de"}},
              "transactions":[{"id":"t1","kind":"SALE","status":"SUCCESS","gateway":"paypal","amountSet":{"shopMoney":{"amount":"19.90","currencyCode":"EUR"}},"paymentDetails":{"paymentMethodName":"paypal"}}],
              "lineItems":{"nodes":[{"id":"li1","sku":"A-1","quantity":2,"isGiftCard":false,"taxable":true,
                "originalUnitPriceSet":{"shopMoney":{"amount":"9.95","currencyCode":"EUR"}},
                "taxLines":[{"rate":0.19,"title":"MwSt","priceSet":{"shopMoney":{"amount":"3.18","currencyCode":"EUR"}}}],
                "lineItemGroup":{"id":"g1","title":"Set","quantity":1,"productId":"p9","variantSku":"SET-1"}}]},
              "currentTotalPriceSet":{"shopMoney":{"amount":"19.90","currencyCode":"EUR"}}}}],
              "pageInfo":{"hasNextPage":true,"endCursor":"c1"}}}}
            """);
        var criteria = new OrderImportCriteria(["paid"], "unfulfilled", true, null, [], null);

        // The arguments are the search criteria, page size 50, the cursor to continue after, and a
        // metafield selection with one order key and an empty second list.
        var result = await Factory(shop).GetOrderClient(1).GetImportOrdersAsync(criteria, 50, "c0", CancellationToken.None,
            new OrderMetafieldSelection(["erp.cost_center"], []));

        var request = shop.Requests.Single();
        Assert.Equal("/admin/api/graphql.json", request.Path);
        Assert.Equal("secret-1", request.Token);
        // The query declares the order metafield-key variable because a key is selected. The empty
        // second list leaves the customer key variable out of the query entirely.
        Assert.Contains("$orderMetafieldKeys: [String!]", request.Json.GetProperty("query").GetString());
        Assert.DoesNotContain("customerMetafieldKeys", request.Json.GetProperty("query").GetString());
        // The search string is sent exactly as the criteria produce it, so its format is covered
        // by the criteria tests.
        Assert.Equal(criteria.ToSearchQuery(), request.Variables.GetProperty("query").GetString());
        Assert.Equal(50, request.Variables.GetProperty("first").GetInt32());
        Assert.Equal("c0", request.Variables.GetProperty("after").GetString());
        Assert.Equal("erp.cost_center", request.Variables.GetProperty("orderMetafieldKeys")[0].GetString());

        var order = result.Orders!.Edges!.Single().Node!;
        // Locale is read from customerLocale. QualifiedKey joins namespace and key with a dot, so
        // erp and cost_center give erp.cost_center.
        Assert.Equal(("de-DE", "a@b.de", "erp.cost_center", "c1"), (order.Locale, order.Customer!.DefaultEmailAddress!.EmailAddress, order.Metafields!.Nodes![0].QualifiedKey, result.Orders.PageInfo!.EndCursor));
        var line = order.LineItems!.Nodes!.Single();
        // Money amounts arrive as JSON strings and are read through AmountDecimal, so "9.95"
        // becomes 9.95m. The tax rate is already a number.
        Assert.Equal((9.95m, 0.19m, 2, "SET-1"), (line.OriginalUnitPriceSet!.ShopMoney!.AmountDecimal, line.TaxLines![0].Rate, line.Quantity, line.LineItemGroup!.VariantSku));
        Assert.Equal(("paypal", 19.90m), (order.Transactions![0].PaymentDetails!.PaymentMethodName, order.CurrentTotalPriceSet!.ShopMoney!.AmountDecimal));
    }

    [Fact]
    public async Task Catalogs_are_read_with_price_list_publication_and_market()
    {
        using var shop = new ShopListener("""
            {"data":{"catalogs":{"edges":[{"node":{"id":"cat1","title":"DE","status":"ACTIVE","priceList":{"id":"pl1","currency":"EUR"},
              "publication":{"id":"pub1"},"markets":{"nodes":[{"id":"m1","name":"Germany"}]}}}],"pageInfo":{"hasNextPage":false,"endCursor":null}}}}
            """);

        var page = await Factory(shop).GetCatalogClient(1).GetCatalogsAsync(25, null, CancellationToken.None);

        var node = page.Catalogs!.Edges!.Single().Node!;
        Assert.Equal(("cat1", "EUR", "pub1", "m1"), (node.Id, node.PriceList!.Currency, node.Publication!.Id, node.Markets!.Nodes![0].Id));
        // No cursor is passed here, so the after variable is omitted from the request rather than
        // sent as null.
        Assert.False(shop.Requests.Single().Variables.TryGetProperty("after", out _));
    }

    [Fact]
    public async Task Market_update_price_list_and_return_inputs_take_the_shop_schema_fields()
    {
        // Replies in call order: the market's current regions, the update result, the price list
        // creation and the return creation. The region read lets the client turn country codes
        // into add and delete sets.
        using var shop = new ShopListener(
            """{"data":{"market":{"regions":{"nodes":[{"id":"r-de","code":"DE"},{"id":"r-at","code":"AT"}]}}}}""",
            """{"data":{"marketUpdate":{"market":{"id":"m1","handle":"dach","status":"ACTIVE"},"userErrors":[]}}}""",
            """{"data":{"priceListCreate":{"priceList":{"id":"pl9"},"userErrors":[]}}}""",
            """{"data":{"returnCreate":{"return":{"id":"ret1","status":"OPEN"},"userErrors":[]}}}""");
        var factory = Factory(shop);

        // The market currently has DE and AT, and the update asks for DE and FR. FR goes into
        // conditionsToAdd by country code, AT's region id r-at goes into conditionsToDelete, and
        // DE is left alone.
        var result = await factory.GetMarketWriteClient(1).UpdateMarketAsync("m1", "DACH", "dach", ["DE", "FR"], true, CancellationToken.None);
        await factory.GetPriceListClient(1).CreateAsync("DACH", "EUR", "c1", CancellationToken.None);
        await factory.GetOrderClient(1).CreateReturnAsync("o1", [new("fl1", 2)], "rr1", "SC-RETURN", CancellationToken.None);

        Assert.Equal("m1", result.MarketUpdate!.Market!.Id);
        var conditions = shop.Requests[1].Variables.GetProperty("input").GetProperty("conditions");
        Assert.Equal("FR", conditions.GetProperty("conditionsToAdd").GetProperty("regionsCondition").GetProperty("regions")[0].GetProperty("countryCode").GetString());
        Assert.Equal("r-at", conditions.GetProperty("conditionsToDelete").GetProperty("regionsCondition").GetProperty("regionIds")[0].GetString());
        var priceList = shop.Requests[2].Variables.GetProperty("input");
        // The price list is tied to the catalog id passed in and gets a parent adjustment of type
        // PERCENTAGE_INCREASE, which is not a CreateAsync argument.
        Assert.Equal(("c1", "PERCENTAGE_INCREASE"), (priceList.GetProperty("catalogId").GetString(), priceList.GetProperty("parent").GetProperty("adjustment").GetProperty("type").GetString()));
        // The fourth CreateReturnAsync argument ends up as the return line's returnReasonNote.
        Assert.Equal("SC-RETURN", shop.Requests[3].Variables.GetProperty("returnLineItems")[0].GetProperty("returnReasonNote").GetString());
    }

    [Fact]
    public async Task Location_is_created_with_its_input_variable()
    {
        using var shop = new ShopListener("""{"data":{"locationAdd":{"location":{"id":"gid://shopify/Location/5","name":"Default","isActive":true},"userErrors":[]}}}""");
        var factory = Factory(shop);

        // Only one request is sent, and the result is read from the locationAdd payload. The
        // address record's first and last values reach address1 and countryCode.
        var created = await factory.GetLocationClient(1).GetOrCreateLocationAsync(
            new LocationCreateVariables { Name = "Default", Address = new LocationCreateAddressVariables("Weg 1", "Bonn", "53111", "DE") }, CancellationToken.None);

        Assert.Equal("gid://shopify/Location/5", created.Location!.Id);
        var input = shop.Requests.Single().Variables.GetProperty("input");
        Assert.Equal(("Default", "Weg 1", "DE"), (input.GetProperty("name").GetString(), input.GetProperty("address").GetProperty("address1").GetString(), input.GetProperty("address").GetProperty("countryCode").GetString()));
    }

    [Fact]
    public async Task Metafield_definitions_and_bundle_operation_are_read()
    {
        // Replies in order: an existing definition list, a definition create refused with a user
        // error, and a bundle product operation.
        using var shop = new ShopListener(
            """{"data":{"metafieldDefinitions":{"nodes":[{"id":"d1"}]}}}""",
            """{"data":{"metafieldDefinitionCreate":{"createdDefinition":null,"userErrors":[{"field":["definition"],"message":"pin limit reached"}]}}}""",
            """{"data":{"productOperation":{"status":"COMPLETE","id":"op1","product":{"id":"p1","variants":{"nodes":[{"id":"v1","sku":"B-1","inventoryItem":{"id":"ii1"}}]}},"userErrors":[]}}}""");
        var factory = Factory(shop);

        Assert.True(await factory.GetMetaFieldClient(1).HasDefinitionAsync("ORDER", "erp", "number", CancellationToken.None));
        // The refused create is read from the returned payload's user errors instead of being
        // thrown, unlike the calls in the last test.
        var refused = await factory.GetMetaFieldClient(1).CreateDefinitionAsync(
            new MetaFieldDefinitionInput { OwnerType = "ORDER", Namespace = "erp", Key = "number", Type = "single_line_text_field", Name = "ERP", Pin = true, StorefrontAccess = "NONE" }, CancellationToken.None);
        Assert.Equal("pin limit reached", refused!.UserErrors![0].Message);
        var definition = shop.Requests[1].Variables.GetProperty("definition");
        // Pin and storefront access are sent as pin and access.storefront. Description is left
        // unset and is not sent at all.
        Assert.Equal((true, "NONE", false), (definition.GetProperty("pin").GetBoolean(), definition.GetProperty("access").GetProperty("storefront").GetString(), definition.TryGetProperty("description", out _)));
        var operation = (await factory.GetProductBundleClient(1).GetProductOperationAsync("op1")).ProductOperation!;

        Assert.Equal(("COMPLETE", "ii1"), (operation.Status, operation.Product!.Variants!.Nodes![0].InventoryItem!.Id));
        Assert.Equal("ORDER", shop.Requests[0].Variables.GetProperty("ownerType").GetString());
    }

    [Fact]
    public async Task Bulk_mutation_variables_are_uploaded_to_the_staged_target_and_the_mutation_started()
    {
        ShopListener shop = null!;
        // Three routes: /upload accepts the file with 204, and stagedUploadsCreate returns a
        // target pointing at the listener's /upload with a key parameter. Every other request gets
        // the bulkOperationRunMutation reply.
        shop = new ShopListener(request => request.Path == "/upload" ? (204, "")
            : request.Body.Contains("stagedUploadsCreate")
                ? (200, """{"data":{"stagedUploadsCreate":{"stagedTargets":[{"url":"URL","resourceUrl":"","parameters":[{"name":"key","value":"tmp/vars.jsonl"}]}],"userErrors":[]}}}""".Replace("URL", shop.Url + "upload"))
                : (200, """{"data":{"bulkOperationRunMutation":{"bulkOperation":{"id":"gid://shopify/BulkOperation/9","status":"CREATED","createdAt":"2026-05-01T10:00:00Z","fileSize":null,"query":"q","rootObjectCount":"0","url":"https://r/1","partialDataUrl":null},"userErrors":[]}}}"""));
        using var _ = shop;
        var services = shop.Services();
        var factory = services.GetRequiredService<IGraphQLClientFactory>();

        // The flow creates a staged target, posts the JSONL variables to it, then starts the bulk
        // mutation with the key parameter's value as upload path.
        var staged = await factory.GetFileUploadClient(1).CreateStagedUploadAsync("vars", CancellationToken.None);
        Assert.True(await services.GetRequiredService<IBulkFileClient>().UploadBulkVariablesAsync(staged.StagedTargets![0], "{\"input\":{\"title\":\"A\"}}\n"));
        var bulk = await factory.GetProductClient(1).UpsertProductAsync(staged.StagedTargets[0].UploadParameters![0].Value, CancellationToken.None);

        var upload = shop.Requests[0].Variables.GetProperty("input")[0];
        Assert.Equal(("BULK_MUTATION_VARIABLES", "POST", "vars"), (upload.GetProperty("resource").GetString(), upload.GetProperty("httpMethod").GetString(), upload.GetProperty("filename").GetString()));
        Assert.Contains("tmp/vars.jsonl", shop.Requests[1].Body);
        // The upload form carries the target's parameters plus a part named file, so the key and
        // the JSONL body both appear in it.
        Assert.Contains("name=file", shop.Requests[1].Body);
        Assert.Contains("{\"input\":{\"title\":\"A\"}}", shop.Requests[1].Body);
        Assert.Equal("tmp/vars.jsonl", shop.Requests[2].Variables.GetProperty("uploadPath").GetString());
        Assert.Contains("productSet(input: $input)", shop.Requests[2].Variables.GetProperty("mutation").GetString());
        Assert.Equal(("gid://shopify/BulkOperation/9", "https://r/1"), (bulk!.BulkOperation!.BulkOperation!.Id, bulk.BulkOperation.BulkOperation.Url.Value));
    }

    [Fact]
    public async Task User_errors_throttling_and_http_failures_become_exceptions()
    {
        // Routing by operation name: a price-list delete with userErrors, a media delete whose
        // errors sit under mediaUserErrors, a catalogs query answered with a THROTTLED top-level
        // error, and HTTP 500 for anything else.
        using var shop = new ShopListener(request => request.Body.Contains("priceListFixedPricesDelete")
            ? (200, """{"data":{"priceListFixedPricesDelete":{"deletedFixedPriceVariantIds":[],"userErrors":[{"field":["variantIds"],"message":"not found","code":"PRICE_NOT_FIXED"}]}}}""")
            : request.Body.Contains("productDeleteMedia")
                ? (200, """{"data":{"productDeleteMedia":{"deletedMediaIds":null,"mediaUserErrors":[{"field":["mediaIds"],"message":"gone"}]}}}""")
                : request.Body.Contains("catalogs")
                    ? (200, """{"errors":[{"message":"Throttled","extensions":{"code":"THROTTLED"}}]}""")
                    : (500, "oops"));
        var factory = Factory(shop);

        // User errors raise ShopifyApiException, and the typed payload with its error code stays
        // reachable through GetPayload.
        var userErrors = await Assert.ThrowsAsync<ShopifyApiException>(() => factory.GetPriceListClient(1).RemoveFixedPricesAsync("pl1", ["v1"], CancellationToken.None));
        Assert.Equal("PRICE_NOT_FIXED", userErrors.GetPayload<PriceListFixedPricesDeleteDto>()!.UserErrors![0].Code);
        Assert.Contains("gone", (await Assert.ThrowsAsync<ShopifyApiException>(() => factory.GetProductMediaClient(1).RemoveProductMediaAsync("p1", ["m1"]))).UserErrors);
        // A THROTTLED error code maps to its own exception type instead of the general API
        // exception.
        await Assert.ThrowsAsync<ShopifyThrottleException>(() => factory.GetCatalogClient(1).GetCatalogsAsync(10, null, CancellationToken.None));
        // A failing HTTP status is wrapped: the ShopifyApiException keeps an HttpRequestException
        // as its inner exception.
        var failed = await Assert.ThrowsAsync<ShopifyApiException>(() => factory.GetOrderClient(1).GetReturnReasonDefinitionsAsync(CancellationToken.None));
        Assert.IsType<HttpRequestException>(failed.InnerException);
    }
}
