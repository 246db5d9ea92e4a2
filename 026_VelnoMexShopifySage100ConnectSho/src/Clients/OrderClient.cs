/*
 * Wraps the Shopify Admin GraphQL operations the order sync needs: counting and paging through
 * orders, creating fulfillments and updating their tracking, marking orders paid, cancelling,
 * tagging, editing orders, refunds and returns. Each public method builds a variable map from its
 * arguments and takes the matching operation text from a private builder. It hands both to the
 * inherited SendQueryAsync or SendMutationAsync and returns the typed answer as it is. Optional
 * inputs are mostly left out of the map when empty, so the operation's declared defaults or
 * Shopify's own apply. Only the order import query is assembled at run time: one
 * OrderMetafieldSelection decides both the variable declarations and the metafield blocks, and the
 * same selection has to decide which key variables are sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Order;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.OrderFulfillment;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Search;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Validation;
using GraphQL.Client.Http;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Clients;

/// <summary>
/// Class OrderClient.
/// Implements the <see cref="BaseClient" />
/// Implements the <see cref="IOrderClient" />
/// Implements the <see cref="System.IDisposable" />
/// </summary>
/// <seealso cref="BaseClient" />
/// <seealso cref="IOrderClient" />
/// <seealso cref="System.IDisposable" />
public class OrderClient : BaseClient, IOrderClient
{
    /// <summary>
    /// The pagination cursor variable shared by the paged order queries.
    /// </summary>
    internal const string AfterVariable = "after";

    /// <summary>
    /// The variable that receives the order metafield keys. Only declared when the order block is requested.
    /// </summary>
    internal const string OrderMetafieldKeysVariable = "orderMetafieldKeys";

    /// <summary>
    /// The variable that receives the customer metafield keys. Only declared when the customer block is requested.
    /// </summary>
    internal const string CustomerMetafieldKeysVariable = "customerMetafieldKeys";

    /// <summary>
    /// Initializes a new instance of the <see cref="OrderClient"/> class.
    /// </summary>
    /// <param name="client"> The http client. </param>
    public OrderClient(
        GraphQLHttpClient client,
        GraphQLResponseValidator graphQlResponseValidator) : base(client, graphQlResponseValidator)
    {
    }

    /// <summary>
    /// Get the number of orders, filtered by the specified <paramref name="criteria"/>.
    /// </summary>
    /// <param name="criteria"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async Task<OrderCountDto> GetOrderCountAsync(OrderImportCriteria criteria, CancellationToken cancellationToken)
    {
        // The count query declares its own default of 2000 for $limit. The value sent below
        // overrides that default, so the default only matters if the limit variable is ever left
        // out of the map.
        var query = GetOrderCountQuery();
        // An anonymous object works as the variable bag here because its property names, query and
        // limit, match the operation's $query and $limit exactly. The search string comes from the
        // same ToSearchQuery conversion the import uses, so a count and an import built from the
        // same criteria filter alike.
        var variables = new
        {
            query = criteria.ToSearchQuery(),
            limit = 2000
        };

        // Count and precision come back exactly as Shopify reports them; this method does not
        // interpret the precision value.
        return await SendQueryAsync<OrderCountDto>(query, variables, cancellationToken);
    }

    /// <summary>
    /// Fetches one page of the order import as delivered by Shopify: every amount is the Shopify truth,
    /// untouched. <paramref name="metafieldSelection"/> opts in to metafield data per resource
    /// (<see cref="OrderMetafieldSelection"/>); omitted it defaults to none, and the query carries no
    /// metafield block at all - in practice most shops keep none.
    /// </summary>
    public async Task<OrderExportDto> GetImportOrdersAsync(
        OrderImportCriteria criteria,
        int ordersPerPage,
        string afterCursor,
        CancellationToken cancellationToken,
        OrderMetafieldSelection metafieldSelection = null)
    {
        // A null selection is treated as no metafields at all. The same selection object must
        // drive both the query text and the variables below. GetOrderImportQuery declares a key
        // variable only when the matching Includes flag is set, and the lines below send it under
        // the same condition.
        var selection = metafieldSelection ?? OrderMetafieldSelection.None;
        // The query text depends only on the selection, so every page of one import is built from
        // identical text.
        var query = GetOrderImportQuery(selection);
        // A dictionary is used instead of an anonymous object because the cursor and the two key
        // variables are added conditionally. query and first match $query and $first in the import
        // query. $first is declared Int!, so ordersPerPage is always sent.
        var variables = new Dictionary<string, object>
        {
            ["query"] = criteria.ToSearchQuery(),
            ["first"] = ordersPerPage
        };

        // A null, empty or whitespace cursor leaves $after unset, so orders(after:) receives null
        // and the first page is returned. Example: afterCursor "" yields page one, while the
        // endCursor from the previous page's pageInfo yields the next page.
        if (!string.IsNullOrWhiteSpace(afterCursor))
        {
            // AfterVariable has to stay equal to the literal $after written into the query
            // template; the constant is not substituted into that text.
            variables[AfterVariable] = afterCursor;
        }

        // Only a requested block becomes a query variable: the keys are dead weight otherwise and
        // most shops keep no such metafields.
        if (selection.IncludesOrderMetafields)
        {
            // This is the same flag ApplyMetafieldSelection uses to add the $orderMetafieldKeys
            // declaration and the order metafields block. The variable is therefore sent exactly
            // when the query declares it.
            variables[OrderMetafieldKeysVariable] = selection.OrderKeys;
        }

        if (selection.IncludesCustomerMetafields)
        {
            // Same pairing as the order keys: the customer key list is sent only when the
            // $customerMetafieldKeys declaration and the customer block are in the text.
            variables[CustomerMetafieldKeysVariable] = selection.CustomerKeys;
        }

        // Only one page is returned. Following pageInfo.hasNextPage and endCursor to fetch further
        // pages is left to the caller.
        return await SendQueryAsync<OrderExportDto>(query, variables, cancellationToken);
    }

    /// <summary>
    /// Mark the specified <paramref name="fulfillmentOrderId"/> as created.
    /// The mutation creates the fulfillment for all remaining items with the given tracking values, which default to:
    /// Carrier: "Processed by ERP", Tracking-Number: "", Tracking-URL: null
    /// </summary>
    public async Task<CreateFulfillmentWithEmptyTrackingData> MarkOrderAsCreatedAsync(
        string fulfillmentOrderId,
        string carrier,
        string trackingNumber,
        Uri trackingUrl,
        CancellationToken cancellationToken)
    {
        // Only the fulfillment order id is mandatory, since it is declared ID! in the mutation.
        // The tracking variables are added below only when they carry a value.
        var variables = new Dictionary<string, object>
        {
            ["fulfillmentOrderId"] = fulfillmentOrderId,
        };

        // A null, empty or whitespace carrier is left out instead of being sent, so the mutation's
        // declared default "Processed by ERP" takes effect. Sending an empty string would override
        // that default with the empty string.
        if (!string.IsNullOrWhiteSpace(carrier))
        {
            variables.Add("carrier", carrier);
        }

        // Follows the same rule as the carrier: an omitted tracking number falls back to the
        // declared default, an empty string.
        if (!string.IsNullOrWhiteSpace(trackingNumber))
        {
            variables.Add("trackingNumber", trackingNumber);
        }

        // A null URL is left out. $trackingUrl has no declared default, so the url field of the
        // tracking info then receives null.
        if (trackingUrl != null)
        {
            // The URL scalar travels as a string, so the Uri is turned into text before it goes
            // into the map.
            variables.Add("trackingUrl", trackingUrl.ToString());
        }

        // The mutation fulfils everything still open on this one fulfillment order, and
        // notifyCustomer is fixed to false in its text. This path offers neither a line selection
        // nor a notification switch; CreateFulfillmentAsync does.
        var query = GetMarkOrderAsCreatedMutation();
        return await SendMutationAsync<CreateFulfillmentWithEmptyTrackingData>(
            query,
            variables,
            cancellationToken);
    }

    /// <summary>
    /// Gets the full fulfillment data for the specified <paramref name="orderId"/>.
    /// </summary>
    public async Task<FulfillmentDto> GetFulfillmentDataAsync(string orderId, CancellationToken cancellationToken)
    {
        var variables = new Dictionary<string, object>
        {
            ["orderId"] = orderId,
        };

        // The query asks for at most 50 fulfillments, each with at most 50 line item ids and its
        // tracking info.
        var query = GetOrderFulfillmentQuery();

        return await SendQueryAsync<FulfillmentDto>(
            query,
            variables,
            cancellationToken);
    }

    /// <summary>
    /// Updates the tracking information for a specified <paramref name="fulfillmentId"/>.
    /// </summary>
    public async Task<OrderFulfillmentTrackingInfoUpdateData> UpdateTrackingDataAsync(
        string fulfillmentId,
        string carrier,
        IReadOnlyCollection<string> trackingNumbers,
        Uri trackingUrl,
        CancellationToken cancellationToken,
        bool notifyCustomer = false)
    {
        // carrier and notifyCustomer are always put in the map; a null carrier is passed as null,
        // not omitted. trackingNumbers is copied with LINQ's ToArray, so a null collection throws
        // ArgumentNullException before any request is made, and an empty collection sends an empty
        // list.
        var variables = new Dictionary<string, object>
        {
            ["fulfillmentId"] = fulfillmentId,
            ["carrier"] = carrier,
            ["trackingNumbers"] = trackingNumbers.ToArray(),
            ["notifyCustomer"] = notifyCustomer,
        };

        // The mutation accepts a list of URLs, but this method supplies at most one. A non-null
        // URL becomes a one-element array, and a null URL leaves $trackingUrls unset.
        if (trackingUrl != null)
        {
            variables.Add("trackingUrls", new[] { trackingUrl.ToString() });
        }

        // notifyCustomer defaults to false both in this method's signature and in the mutation's
        // declaration. Because the method always sends the value, only the signature's default is
        // used in practice.
        var query = GetUpdateTrackingDataMutation();
        return await SendMutationAsync<OrderFulfillmentTrackingInfoUpdateData>(
            query,
            variables,
            cancellationToken);
    }

    /// <summary>
    /// Gets all fulfillment orders (with line items) for the specified <paramref name="orderId"/>.
    /// </summary>
    public async Task<FulfillmentOrdersDto> GetFulfillmentOrdersAsync(string orderId, CancellationToken cancellationToken)
    {
        var variables = new Dictionary<string, object>
        {
            ["orderId"] = orderId,
        };

        // The query returns up to 20 fulfillment orders with up to 250 line items each. Each line
        // carries its total and remaining quantity, its own id and the order line id and SKU. The
        // fulfillment order id and fulfillment order line item id are the two id kinds
        // CreateFulfillmentAsync sends in its groups.
        var query = GetFulfillmentOrdersQuery();
        return await SendQueryAsync<FulfillmentOrdersDto>(query, variables, cancellationToken);
    }

    /// <summary>
    /// Creates a fulfillment covering the given fulfillment orders with the specified tracking info.
    /// Shopify CreateFulfillment (fulfillmentCreateV2) does not accept an empty tracking-number
    /// string; empty values are omitted from the tracking info so Shopify applies its own defaults.
    /// </summary>
    public async Task<CreateFulfillmentWithEmptyTrackingData> CreateFulfillmentAsync(
        IReadOnlyList<FulfillmentOrderGroupInput> groups,
        string trackingCompany,
        string trackingNumber,
        string trackingUrl,
        bool notifyCustomer,
        CancellationToken cancellationToken)
    {
        // Each group becomes one lineItemsByFulfillmentOrder entry that lists its line items and
        // quantities. The anonymous property names have to match Shopify's input field names.
        // Example: two groups, one with lines A x2 and B x1 and one with C x3, yield two entries
        // carrying [A:2, B:1] and [C:3]. A null groups list throws ArgumentNullException from
        // Select.
        var fulfillmentVars = new Dictionary<string, object>
        {
            // One notification for the whole set, not one per fulfillment order (Shopify configuration).
            ["notifyCustomer"] = notifyCustomer,
            ["lineItemsByFulfillmentOrder"] = groups.Select(g => new
            {
                fulfillmentOrderId = g.FulfillmentOrderId,
                fulfillmentOrderLineItems = g.LineItems.Select(li => new
                {
                    id = li.FulfillmentOrderLineItemId,
                    quantity = li.Quantity
                }).ToArray()
            }).ToArray()
        };

        // Tracking info is sent only when a company or a number exists, and a URL on its own is
        // dropped. Example: company empty, number "12345" and a URL gives trackingInfo with number
        // and url. Company and number both empty with a URL set gives no trackingInfo key at all.
        if (!string.IsNullOrWhiteSpace(trackingCompany) || !string.IsNullOrWhiteSpace(trackingNumber))
        {
            // Each field is added only when it has a value, so Shopify never receives an empty
            // tracking-number string.
            var tracking = new Dictionary<string, object>();
            if (!string.IsNullOrWhiteSpace(trackingCompany)) tracking["company"] = trackingCompany;
            if (!string.IsNullOrWhiteSpace(trackingNumber)) tracking["number"] = trackingNumber;
            if (!string.IsNullOrWhiteSpace(trackingUrl)) tracking["url"] = trackingUrl;
            // The nested dictionary becomes the trackingInfo input object inside the fulfillment.
            fulfillmentVars["trackingInfo"] = tracking;
        }

        // The whole fulfillment input travels as the single $fulfillment variable of type
        // FulfillmentV2Input!. That is why the fields above are built as a nested map and not as
        // separate variables.
        var variables = new Dictionary<string, object>
        {
            ["fulfillment"] = fulfillmentVars
        };

        var query = GetCreateFulfillmentMutation();

        return await SendMutationAsync<CreateFulfillmentWithEmptyTrackingData>(
            query,
            variables,
            cancellationToken);
    }

    /// <summary>
    /// Marks the specified order as paid. Used to keep Shopify's payment status in line with the accounting master.
    /// </summary>
    public async Task<OrderMarkAsPaidData> MarkOrderAsPaidAsync(string orderId, CancellationToken cancellationToken)
    {
        // orderMarkAsPaid takes an input object, so the order id is wrapped in a nested map under
        // input.id instead of being a top-level variable.
        var variables = new Dictionary<string, object>
        {
            ["input"] = new Dictionary<string, object> { ["id"] = orderId }
        };

        var query = GetMarkOrderAsPaidMutation();

        // The answer holds the order id, its financial status after the call and userErrors.
        // Nothing here checks whether the status actually changed.
        return await SendMutationAsync<OrderMarkAsPaidData>(query, variables, cancellationToken);
    }

    /// <summary>
    /// Cancels the specified order. <paramref name="reason"/> is an <c>OrderCancelReason</c> enum value,
    /// Shopify renders an invalid value as a <c>graphQLErrors</c> list that carries no machine-readable
    /// classification, so the caller must pass a known value (CUSTOMER, INVENTORY, FRAUD, DECLINED, OTHER, STAFF).
    /// </summary>
    public async Task<OrderCancelData> CancelOrderAsync(
        string orderId,
        string reason,
        bool refund,
        bool restock,
        bool notifyCustomer,
        string staffNote,
        CancellationToken cancellationToken)
    {
        // All six values are sent as given. reason is not checked here and has to be an
        // OrderCancelReason name. staffNote may be null, which the nullable $staffNote accepts.
        // The answer carries a job id and a done flag, not the order itself.
        var variables = new Dictionary<string, object>
        {
            ["orderId"] = orderId,
            ["notifyCustomer"] = notifyCustomer,
            ["refund"] = refund,
            ["restock"] = restock,
            ["reason"] = reason,
            ["staffNote"] = staffNote
        };

        var query = GetCancelOrderMutation();

        // Errors for this mutation come back in orderCancelUserErrors, not in the userErrors field
        // the other mutations in this class select.
        return await SendMutationAsync<OrderCancelData>(query, variables, cancellationToken);
    }

    /// <summary>
    /// Adds tags to the specified order.
    /// </summary>
    public async Task<TagsAddData> AddOrderTagsAsync(string orderId, IReadOnlyList<string> tags, CancellationToken cancellationToken)
    {
        // The tag list is passed as given. The mutation declares it [String!]!, so neither the
        // list nor any tag in it may be null.
        var variables = new Dictionary<string, object> { ["id"] = orderId, ["tags"] = tags };

        var query = GetAddOrderTagsMutation();

        return await SendMutationAsync<TagsAddData>(query, variables, cancellationToken);
    }

    /// <summary>
    /// Opens an order edit session. Returns the calculated order (edit session) ID and its current line items.
    /// </summary>
    public async Task<OrderEditBeginData> BeginOrderEditAsync(string orderId, CancellationToken cancellationToken)
    {
        // The calculated order id and the calculated line item ids in this answer are the ids
        // SetOrderEditQuantityAsync and CommitOrderEditAsync take.
        var variables = new Dictionary<string, object> { ["orderId"] = orderId };

        var query = GetBeginOrderEditMutation();

        // Up to 250 calculated line items come back, each with its quantity, editableQuantity and
        // variant id.
        return await SendMutationAsync<OrderEditBeginData>(query, variables, cancellationToken);
    }

    /// <summary>
    /// Sets the quantity of a line item within an open order edit session. Quantity 0 removes the line item.
    /// The order edit engine handles returning/restocking applicable lines.
    /// </summary>
    public async Task<OrderEditSetQuantityData> SetOrderEditQuantityAsync(
        string calculatedOrderId,
        string calculatedLineItemId,
        int quantity,
        CancellationToken cancellationToken)
    {
        // restock is fixed to false on every call; this method offers no way to request
        // restocking. The quantity is sent as is: 0 removes the line, and any other value sets the
        // new quantity.
        var variables = new Dictionary<string, object>
        {
            ["calculatedOrderId"] = calculatedOrderId,
            ["lineItemId"] = calculatedLineItemId,
            ["quantity"] = quantity,
            ["restock"] = false
        };

        // An edit runs as begin, then any number of set-quantity calls, then commit. The same
        // calculatedOrderId is threaded through all three steps.
        var query = GetSetOrderEditQuantityMutation();

        return await SendMutationAsync<OrderEditSetQuantityData>(query, variables, cancellationToken);
    }

    /// <summary>
    /// Commits an open order edit session.
    /// </summary>
    public async Task<OrderEditCommitData> CommitOrderEditAsync(
        string calculatedOrderId,
        bool notifyCustomer,
        string staffNote,
        CancellationToken cancellationToken)
    {
        // A null staff note is sent as an empty string. notifyCustomer is passed as given.
        var variables = new Dictionary<string, object>
        {
            ["calculatedOrderId"] = calculatedOrderId,
            ["notifyCustomer"] = notifyCustomer,
            ["staffNote"] = staffNote ?? string.Empty
        };

        var query = GetCommitOrderEditMutation();

        return await SendMutationAsync<OrderEditCommitData>(query, variables, cancellationToken);
    }

    /// <summary>
    /// Gets the data needed to create a credit note: the outstanding balance, the order's refundable
    /// transactions and its full/remaining shipping amounts.
    /// </summary>
    public async Task<OrderRefundContextData> GetOrderRefundContextAsync(string orderId, CancellationToken cancellationToken)
    {
        // The query returns the outstanding balance, the subtotal, total shipping, up to 20
        // transactions and up to 250 past refunds with their notes.
        var variables = new Dictionary<string, object> { ["orderId"] = orderId };

        var query = GetOrderRefundContextQuery();

        return await SendQueryAsync<OrderRefundContextData>(query, variables, cancellationToken);
    }

    /// <summary>
    /// Creates a credit note as a lump sum against an order and returns Shopify's answer verbatim
    /// (userErrors and all), so the caller decides what counts as a failure. The refund amount is
    /// formatted with the invariant culture (a comma decimal separator is rejected).
    /// </summary>
    public async Task<RefundCreateData> CreateRefundAsync(
        string orderId,
        string gateway,
        string parentTransactionId,
        decimal amount,
        decimal shippingAmount,
        string note,
        CancellationToken cancellationToken)
    {
        // amount is formatted with the invariant culture, so the Money scalar always gets a dot as
        // decimal separator. Example: 12.5m becomes "12.5" and 1234.50m becomes "1234.50" on any
        // thread culture, where a comma culture would give "12,5". A null note is sent as an empty
        // string. gateway and parentId are required by the mutation and are passed unchecked.
        var variables = new Dictionary<string, object>
        {
            ["orderId"] = orderId,
            ["gateway"] = gateway,
            ["parentId"] = parentTransactionId,
            ["amount"] = amount.ToString(System.Globalization.CultureInfo.InvariantCulture),
            ["note"] = note ?? string.Empty
        };

        // The ShippingRefundAmount input type requires its amount field, so a variable holding
        // "0.00" would not validate - the whole field is left out for a refund without shipping.
        if (shippingAmount > 0m)
        {
            // Example: shippingAmount 4.90m adds shipping { amount: "4.90" }. A value of 0m, or
            // any negative value, leaves $shipping unset, so the refund carries no shipping part.
            variables["shipping"] = new { amount = shippingAmount.ToString(System.Globalization.CultureInfo.InvariantCulture) };
        }

        // The mutation builds one REFUND transaction against parentId for the whole amount. It
        // reads back the refund total and the status of each transaction as well as userErrors.
        var query = GetCreateRefundMutation();

        // Neither userErrors nor the transaction status is inspected here; the caller receives the
        // full answer.
        return await SendMutationAsync<RefundCreateData>(query, variables, cancellationToken);
    }

    /// <summary>
    /// Gets all fulfillments with their line items (two levels). A line item fulfilled in several
    /// shipments appears once per shipment, with its per-shipment quantity.
    /// </summary>
    public async Task<OrderFulfillmentLineItemsData> GetOrderFulfillmentLineItemsAsync(string orderId, CancellationToken cancellationToken)
    {
        // At most 50 fulfillments with 250 line items each are requested. A line shipped in
        // several fulfillments appears once in each, so adding its quantities across fulfillments
        // gives the fulfilled total.
        var variables = new Dictionary<string, object> { ["orderId"] = orderId };

        var query = GetOrderFulfillmentLineItemsQuery();

        return await SendQueryAsync<OrderFulfillmentLineItemsData>(query, variables, cancellationToken);
    }

    /// <summary>
    /// Gets the order's current return state: the order-level state and all returns with their line items.
    /// A line item's <c>processedQuantity</c> already includes refunded quantities, so net = processed - refunded.
    /// </summary>
    public async Task<OrderReturnStateData> GetOrderReturnStateAsync(string orderId, CancellationToken cancellationToken)
    {
        var variables = new Dictionary<string, object> { ["orderId"] = orderId };

        // The query selects __typename for each return line, so ReturnLineItem can be told apart
        // from UnverifiedReturnLineItem. Only ReturnLineItem yields a fulfillment line and an
        // order line id.
        var query = GetOrderReturnStateQuery();

        return await SendQueryAsync<OrderReturnStateData>(query, variables, cancellationToken);
    }

    /// <summary>
    /// Gets the shop's return reason definitions (global, shop-side).
    /// </summary>
    public async Task<ReturnReasonDefinitionsData> GetReturnReasonDefinitionsAsync(CancellationToken cancellationToken)
    {
        var query = GetReturnReasonDefinitionsQuery();

        // This query declares no variables, so null is passed as the variable set.
        return await SendQueryAsync<ReturnReasonDefinitionsData>(query, null, cancellationToken);
    }

    /// <summary>
    /// Creates a (DRAFT) return on the order for the specified lines. Every draft line carries the
    /// shared return reason definition and shop note as its own fields; the draft status is handed
    /// by Shopify.
    /// </summary>
    public async Task<ReturnCreateData> CreateReturnAsync(
        string orderId,
        IReadOnlyList<ReturnLineInput> lines,
        string returnReasonDefinitionId,
        string note,
        CancellationToken cancellationToken)
    {
        // Every input line gets the same reason definition id and note, and a null note becomes an
        // empty string on each line. Example: three lines with a null note give three entries,
        // each with returnReasonNote "" and the one returnReasonDefinitionId.
        var variables = new Dictionary<string, object>
        {
            ["orderId"] = orderId,
            ["returnLineItems"] = lines.Select(x => new
            {
                fulfillmentLineItemId = x.FulfillmentLineItemId,
                quantity = x.Quantity,
                returnReasonDefinitionId = returnReasonDefinitionId,
                returnReasonNote = note ?? string.Empty
            }).ToArray()
        };

        var query = GetCreateReturnMutation();

        return await SendMutationAsync<ReturnCreateData>(query, variables, cancellationToken);
    }

    /// <summary>
    /// Processes a return (DRAFT -> OPEN): each line gets the quantity actually received.
    /// </summary>
    public async Task<ReturnProcessData> ProcessReturnAsync(
        string returnId,
        IReadOnlyList<ReturnProcessLineInput> lines,
        bool notifyCustomer,
        string note,
        CancellationToken cancellationToken)
    {
        // Each entry pairs a return line item id with the quantity actually received. These are
        // ids of the return's own lines, not the fulfillment line ids CreateReturnAsync takes. A
        // null note becomes an empty string.
        var variables = new Dictionary<string, object>
        {
            ["returnId"] = returnId,
            ["returnLineItems"] = lines.Select(x => new
            {
                id = x.ReturnLineItemId,
                quantity = x.Quantity
            }).ToArray(),
            ["notifyCustomer"] = notifyCustomer,
            ["note"] = note ?? string.Empty
        };

        var query = GetProcessReturnMutation();

        return await SendMutationAsync<ReturnProcessData>(query, variables, cancellationToken);
    }

    /// <summary>
    /// The order's remaining refundable balance including prorated shipping, order scope: the amount a
    /// credit note goes out for by default. <c>refundShipping</c> covers the full shipping price.
    /// </summary>
    public async Task<SuggestedRefundData> GetSuggestedRefundAsync(string orderId, bool refundShipping, CancellationToken cancellationToken)
    {
        // refundShipping is passed straight to suggestedRefund. The answer holds the suggested
        // amount and the maximum refundable shipping.
        var variables = new Dictionary<string, object>
        {
            ["orderId"] = orderId,
            ["refundShipping"] = refundShipping
        };

        var query = GetSuggestedRefundQuery();

        return await SendQueryAsync<SuggestedRefundData>(query, variables, cancellationToken);
    }

    /// <summary>
    /// The count operation declares $limit with a default of 2000, the same value
    /// GetOrderCountAsync sends explicitly.
    /// </summary>
    private string GetOrderCountQuery()
        => @"
                        query OrdersCountForErp($query: String, $limit: Int = 2000) {
                          ordersCount(query: $query, limit: $limit) {
                            count
                            precision
                          }
                        }
                    ";

    /// <summary>
    /// The method is static, so the query text can be built without a client instance. As in
    /// GetImportOrdersAsync, a null selection means no metafields.
    /// </summary>
    internal static string GetOrderImportQuery(OrderMetafieldSelection metafieldSelection = null)
    {
        var selection = metafieldSelection ?? OrderMetafieldSelection.None;
        // The template holds three placeholders: {VARIABLES} in the operation signature, and
        // {ORDER_METAFIELDS} and {CUSTOMER_METAFIELDS} inside the order and customer selections.
        // All three must be replaced before the text is sent. It is a plain verbatim string, not
        // an interpolated one, so its GraphQL braces need no escaping. Per order it requests 20
        // transactions, 10 fulfillment orders, 250 line items and 10 shipping lines. Orders are
        // sorted by UPDATED_AT.
        const string query = @"
                    query OrdersForErpExport($first: Int!, $after: String, $query: String{VARIABLES}) {
                      orders(first: $first, after: $after, query: $query, sortKey: UPDATED_AT) {
                        edges {
                          cursor
                          node {
                            id
                            name
                            createdAt
                            updatedAt
                            displayFinancialStatus
                            currencyCode
                            # Diagnostics only - the import filters on tags server side. They are read so the
                            # log can say where an order came from; an order created by a data migration
                            # usually carries the marker of that migration and nothing else identifies it.
                            tags
                            note
                            customerLocale
{ORDER_METAFIELDS}
                            paymentGatewayNames
                            transactions(first: 20) {
                              id
                              paymentId
                              kind
                              status
                              gateway
                              formattedGateway
                              # Amount the transaction moved. For a medium of payment (gift card, store
                              # credit) this is the redeemed value; the order total does not change.
                              amountSet {
                                shopMoney {
                                  amount
                                  currencyCode
                                }
                              }
                              # Refines the gateway into the payment method: Shopify Payments reports the gateway
                              # shopify_payments for card, wallet and local methods alike.
                              paymentDetails {
                                ... on CardPaymentDetails {
                                  paymentMethodName    # e.g. ""card""
                                  wallet               # e.g. APPLE_PAY; null for a plain card payment
                                }
                                ... on LocalPaymentMethodsPaymentDetails {
                                  paymentMethodName
                                }
                                ... on PaypalWalletPaymentDetails {
                                  paymentMethodName
                                }
                                ... on ShopPayInstallmentsPaymentDetails {
                                  paymentMethodName    # e.g. ""shop_pay_installments""
                                }
                              }
                              # Separates Klarna invoice from Klarna instalments - paymentDetails reports both
                              # as ""klarna"". Gateway specific and not a stable contract, so it is read
                              # defensively and only for that one question.
                              receiptJson
                              paymentIcon {
                                url
                              }
                            }
                            
                            customer {
{CUSTOMER_METAFIELDS}
                              defaultEmailAddress {
                                emailAddress
                              },
                              
                              id,
                              firstName,
                              lastName,
                              locale,
                              defaultPhoneNumber {
                                phoneNumber
                              }
                            }
                            
                            # deliveryMethod/assignedLocation tragen den Abholfall: bei Local Pickup ist
                            # shippingAddress null, und der Abholort ist dann die einzige Anschrift, die
                            # die Bestellung nennt.
                            #
                            # pageInfo, weil sich aus einer abgeschnittenen Liste die Versandart falsch
                            # ableiten laesst: eine Abholung mit angeschnittener Liste wird abgewiesen statt
                            # klassifiziert. Die Seitengroesse bleibt deshalb bei 10 - sie entscheidet nur
                            # noch, ab wann abgewiesen wird, und eine Abholung hat ohnehin ein bis zwei
                            # Fulfillment Orders.
                            fulfillmentOrders(first: 10) {
                              nodes {
                                id,
                                status
                                deliveryMethod {
                                  methodType
                                }
                                assignedLocation {
                                  name
                                  address1
                                  address2
                                  city
                                  zip
                                  countryCode
                                }
                              }
                              pageInfo {
                                hasNextPage
                              }
                            }

                            # Current order-level totals (after returns/edits)
                            currentSubtotalPriceSet {
                              shopMoney {
                                amount
                                currencyCode
                              }
                            }
                            currentTotalPriceSet {
                              shopMoney {
                                amount
                                currencyCode
                              }
                            }
                            currentTotalTaxSet {
                              shopMoney {
                                amount
                                currencyCode
                              }
                            }
                            # Verification anchors for the order total check: the subtotal is the sum of
                            # the line items after discounts, totalDiscountsSet the discount sum.
                            subtotalPriceSet {
                              shopMoney {
                                amount
                                currencyCode
                              }
                            }
                            totalDiscountsSet {
                              shopMoney {
                                amount
                                currencyCode
                              }
                            }
                            taxesIncluded
                            taxExempt

                            # Line items with prices and taxes
                            lineItems(first: 250) {
                              nodes {
                                id
                                name
                                sku
                                quantity
                                # The line item properties a theme or a cart transform function attached at
                                # add-to-cart time. The only free-form carrier a line has - the Admin API
                                # knows no metafields on LineItem. Read verbatim and handed to the document
                                # creation; no key means anything to the core itself.
                                customAttributes {
                                  key
                                  value
                                }
                                # Marks a sold gift card. Taken from the line and not from
                                # product { isGiftCard }: the field on the line is never null and costs
                                # nothing extra, while the product is null for a deleted product.
                                isGiftCard
                                originalUnitPriceSet {
                                  shopMoney {
                                    amount
                                    currencyCode
                                  }
                                }
                                # Undiscounted line total. Authority for the pre-discount amount, on the
                                # same basis as quantity, taxLines and discountAllocations (all of them
                                # include refunded and removed quantities).
                                originalTotalSet {
                                  shopMoney {
                                    amount
                                    currencyCode
                                  }
                                }
                                # AUTHORITY for the discount: carries every discount application allocated
                                # to this line - line level, order level (cart) and code based alike.
                                # Lines a discount excludes simply have an empty list.
                                # discountedTotalSet/totalDiscountSet/discountedUnitPriceSet must NOT be
                                # used instead: they exclude order level discounts by definition.
                                discountAllocations {
                                  allocatedAmountSet {
                                    shopMoney {
                                      amount
                                      currencyCode
                                    }
                                  }
                                  discountApplication {
                                    allocationMethod
                                    targetSelection
                                    targetType
                                    value {
                                      ... on MoneyV2 {
                                        amount
                                        currencyCode
                                      }
                                      ... on PricingPercentageValue {
                                        percentage
                                      }
                                    }
                                    ... on DiscountCodeApplication {
                                      code
                                    }
                                    ... on AutomaticDiscountApplication {
                                      title
                                    }
                                    ... on ManualDiscountApplication {
                                      title
                                      description
                                    }
                                    ... on ScriptDiscountApplication {
                                      title
                                    }
                                  }
                                }
                                # Cross check only: Shopify documents this as approximate (rounded per
                                # unit), so it must never drive the calculation.
                                discountedUnitPriceAfterAllDiscountsSet {
                                  shopMoney {
                                    amount
                                    currencyCode
                                  }
                                }
                                product {
                                  id
                                }
                                # Die bestellte Variante. Sie und nicht das Produkt loest den Artikel in der
                                # Beleganlage auf: nur ueber die Varianten-GID kommt die richtige Auspraegung
                                # mit, und nur ueber sie ist eine Position aufloesbar, deren Produkt aus
                                # mehreren Sage-Einzelartikeln zusammengesetzt ist. Null fuer eine Variante,
                                # die nach der Bestellung geloescht wurde - dann greift der Rueckfall auf
                                # product.id.
                                variant {
                                  id
                                  # Vergleichswert, kein Preistraeger: der Beleg wird aus dem Betrag der
                                  # Position bepreist. Das hier ist der Preis von HEUTE, nicht der des
                                  # Bestellzeitpunkts - eine Extension, die die Menge umschreibt, haelt ihren
                                  # abgeleiteten Einzelpreis dagegen und meldet eine Groessenordnung Abstand.
                                  price
                                }
                                taxable
                                # Diagnostics only: quantity after order edits. Deliberately not used for
                                # the calculation, see originalTotalSet above.
                                currentQuantity
                                taxLines {
                                  rate
                                  title
                                  priceSet {
                                    shopMoney {
                                      amount
                                      currencyCode
                                    }
                                  }
                                }
                                # Bundle grouping: for a purchased bundle the components are the line
                                # items; the bundle head is carried here. Null for standalone items.
                                lineItemGroup {
                                  id
                                  title
                                  quantity
                                  productId
                                  variantId
                                  variantSku
                                }
                              }
                            }

                            # Shipping (current) and shipping tax breakdowns
                            currentShippingPriceSet {
                              shopMoney {
                                amount
                                currencyCode
                              }
                            }
                            shippingLines(first: 10) {
                              nodes {
                                id
                                title
                                # Undiscounted shipping price. Kept for diagnostics only - charging it
                                # would ignore a free shipping discount.
                                originalPriceSet {
                                  shopMoney {
                                    amount
                                    currencyCode
                                  }
                                }
                                # The amount the ERP charges: after discounts and refunds.
                                currentDiscountedPriceSet {
                                  shopMoney {
                                    amount
                                    currencyCode
                                  }
                                }
                                discountedPriceSet {
                                  shopMoney {
                                    amount
                                    currencyCode
                                  }
                                }
                                isRemoved
                                taxLines {
                                  rate
                                  title
                                  priceSet {
                                    shopMoney {
                                      amount
                                      currencyCode
                                    }
                                  }
                                }
                              }
                            }

                            additionalFees{
                              id
                              name
                            }

                            # Addresses
                            shippingAddress {
                              firstName
                              lastName
                              company
                              address1
                              address2
                              city
                              province
                              provinceCode
                              zip
                              country
                              countryCodeV2
                              phone
                            }
                            billingAddress {
                              firstName
                              lastName
                              company
                              address1
                              address2
                              city
                              province
                              provinceCode
                              zip
                              country
                              countryCodeV2
                              phone
                            }
                          }
                        }
                        pageInfo {
                          hasNextPage
                          endCursor
                        }
                      }
                    }";

        return ApplyMetafieldSelection(query, selection);
    }

    /// <summary>
    /// Fills in the metafield parts of the order query. The variable declarations and the blocks have to
    /// travel together: an unused declaration makes Shopify reject the whole query, so a shop whose order
    /// or customer carries no instance must get neither the declaration nor the block. Hand-rolled text
    /// replacement - the client library has no substitution support.
    /// </summary>
    private static string ApplyMetafieldSelection(string query, OrderMetafieldSelection selection)
    {
        // The declarations start empty, so without metafields the signature ends at "$query:
        // String" with no trailing comma.
        var variables = string.Empty;

        if (selection.IncludesOrderMetafields)
        {
            // Each declaration carries its own leading comma, so both, one or none can be
            // appended. Example: order keys only give "$query: String, $orderMetafieldKeys:
            // [String!]".
            variables += ", $orderMetafieldKeys: [String!]";
        }

        if (selection.IncludesCustomerMetafields)
        {
            // The variable names in these declarations are literals, while the blocks take them
            // from the constants. Both have to spell the same name, or a block refers to an
            // undeclared variable.
            variables += ", $customerMetafieldKeys: [String!]";
        }

        // All three placeholders are replaced every time, either with content or with an empty
        // string, so no brace placeholder survives. Example: with customer metafields only, a
        // blank line stands where the order block would be, and the customer block appears at its
        // deeper indent. Indentation has no meaning to GraphQL.
        return query
            .Replace("{VARIABLES}", variables)
            .Replace(
                "{ORDER_METAFIELDS}",
                selection.IncludesOrderMetafields ? BuildMetafieldBlock(OrderMetafieldKeysVariable, "                            ") : string.Empty)
            .Replace(
                "{CUSTOMER_METAFIELDS}",
                selection.IncludesCustomerMetafields ? BuildMetafieldBlock(CustomerMetafieldKeysVariable, "                              ") : string.Empty);
    }

    /// <summary>
    /// One metafield block, namespace/key/value/type - what Shopify renders per instance on one resource.
    /// The key filter is given as a variable so one image serves every shop.
    /// </summary>
    private static string BuildMetafieldBlock(string keysVariable, string indent)
        => $"{indent}metafields(keys: $" + keysVariable + ", first: " + 50 + ") {\n" +
           indent + "  nodes {\n" +
           indent + "    namespace\n" +
           indent + "    key\n" +
           indent + "    value\n" +
           indent + "    type\n" +
           indent + "  }\n" +
           indent + "}";

    /// <summary>
    /// Inside a verbatim string a doubled quote is a single quote, so the declared defaults are the
    /// GraphQL strings "Processed by ERP" and an empty string. These defaults only apply when
    /// MarkOrderAsCreatedAsync leaves a variable out. The single lineItemsByFulfillmentOrder entry
    /// lists no line items, which covers everything remaining on that fulfillment order.
    /// </summary>
    private string GetMarkOrderAsCreatedMutation()
        => @"mutation CreateFulfillmentAllRemaining(
  $fulfillmentOrderId: ID!
  $carrier: String = ""Processed by ERP""
  $trackingNumber: String = """"
  $trackingUrl: URL
) {
  fulfillmentCreateV2(
    fulfillment: {
      notifyCustomer: false
      trackingInfo: {
        company: $carrier
        number: $trackingNumber
        url: $trackingUrl
      }
      lineItemsByFulfillmentOrder: [
        {
          fulfillmentOrderId: $fulfillmentOrderId
          # no fulfillmentOrderLineItems -> all remaining
        }
      ]
    }
  ) {
    fulfillment {
      id
      status
      trackingInfo {
        company
        number
        url
      }
    }
    userErrors {
      field
      message
    }
  }
}";

    /// <summary>
    /// This requests up to 50 fulfillments, each with its tracking info and up to 50 line item ids.
    /// fulfillments is selected as a plain list without nodes, unlike the fulfillmentLineItems
    /// connection inside it.
    /// </summary>
    private string GetOrderFulfillmentQuery()
        => @"
query FulfillmentsForOrder($orderId: ID!) {
  order(id: $orderId) {
    id
    fulfillments(first: 50) {
      id
      status
      createdAt
      trackingInfo {
        company
        number
        url
      }
      fulfillmentLineItems(first: 50) {
        nodes {
          lineItem {
            id
          }
        }
      }
    }
  }
}";

    /// <summary>
    /// numbers and urls are lists in the input, but UpdateTrackingDataAsync sends at most one URL.
    /// $notifyCustomer defaults to false when omitted, although the method always sends it.
    /// </summary>
    private string GetUpdateTrackingDataMutation()
        => @"
mutation UpdateFulfillmentTracking(
  $fulfillmentId: ID!,
  $carrier: String,
  $trackingNumbers: [String!],
  $trackingUrls: [URL!],
  $notifyCustomer: Boolean = false
) {
  fulfillmentTrackingInfoUpdate(
    fulfillmentId: $fulfillmentId,
    trackingInfoInput: {
      company: $carrier,
      numbers: $trackingNumbers,
      urls: $trackingUrls
    }
    notifyCustomer: $notifyCustomer
  ) {
    fulfillment {
      id
      status
      trackingInfo {
        company
        number
        url
      }
    }
    userErrors {
      field
      message
    }
  }
}";

    /// <summary>
    /// This requests up to 20 fulfillment orders per order and 250 line items each.
    /// remainingQuantity next to totalQuantity shows how much of each line is still open.
    /// </summary>
    private string GetFulfillmentOrdersQuery()
        => @"
query FulfillmentOrdersForOrder($orderId: ID!) {
  order(id: $orderId) {
    id
    fulfillmentOrders(first: 20) {
      nodes {
        id
        status
        lineItems(first: 250) {
          nodes {
            id
            totalQuantity
            remainingQuantity
            lineItem {
              id
              sku
            }
          }
        }
      }
    }
  }
}";

    /// <summary>
    /// The entire FulfillmentV2Input comes from the caller-built $fulfillment variable. Line
    /// selection, notification and tracking info are therefore all decided in
    /// CreateFulfillmentAsync.
    /// </summary>
    private string GetCreateFulfillmentMutation()
        => @"
mutation CreateFulfillment($fulfillment: FulfillmentV2Input!) {
  fulfillmentCreateV2(fulfillment: $fulfillment) {
    fulfillment {
      id
      status
      trackingInfo {
        company
        number
        url
      }
    }
    userErrors {
      field
      message
    }
  }
}";

    /// <summary>
    /// The answer selects only the order id, its display financial status and userErrors.
    /// </summary>
    private string GetMarkOrderAsPaidMutation()
        => @"
mutation OrderMarkAsPaid($input: OrderMarkAsPaidInput!) {
  orderMarkAsPaid(input: $input) {
    order {
      id
      displayFinancialStatus
    }
    userErrors {
      field
      message
    }
  }
}";

    /// <summary>
    /// The answer selects only the tagged node's id and userErrors.
    /// </summary>
    private string GetAddOrderTagsMutation()
        => @"
mutation AddOrderTags($id: ID!, $tags: [String!]!) {
  tagsAdd(id: $id, tags: $tags) {
    node {
      id
    }
    userErrors {
      field
      message
    }
  }
}";

    /// <summary>
    /// refund, restock and reason are non-null in the declaration, so CancelOrderAsync has to
    /// supply them on every call; notifyCustomer and staffNote are nullable.
    /// </summary>
    private string GetCancelOrderMutation()
        => @"
mutation CancelOrder(
  $orderId: ID!,
  $notifyCustomer: Boolean,
  $refund: Boolean!,
  $restock: Boolean!,
  $reason: OrderCancelReason!,
  $staffNote: String
) {
  orderCancel(
    orderId: $orderId,
    notifyCustomer: $notifyCustomer,
    refund: $refund,
    restock: $restock,
    reason: $reason,
    staffNote: $staffNote
  ) {
    job {
      id
      done
    }
    orderCancelUserErrors {
      field
      message
    }
  }
}";

    /// <summary>
    /// The answer returns the calculated order with up to 250 calculated line items;
    /// editableQuantity is read alongside quantity and variant id.
    /// </summary>
    private string GetBeginOrderEditMutation()
        => @"
mutation BeginOrderEdit($orderId: ID!) {
  orderEditBegin(id: $orderId) {
    calculatedOrder {
      id
      lineItems(first: 250) {
        nodes {
          id
          sku
          quantity
          editableQuantity
          variant {
            id
          }
        }
      }
    }
    userErrors {
      field
      message
    }
  }
}";

    /// <summary>
    /// All four variables are declared non-null, which is why SetOrderEditQuantityAsync always
    /// sends restock, even as false.
    /// </summary>
    private string GetSetOrderEditQuantityMutation()
        => @"
mutation SetOrderEditQuantity($calculatedOrderId: ID!, $lineItemId: ID!, $quantity: Int!, $restock: Boolean!) {
  orderEditSetQuantity(id: $calculatedOrderId, lineItemId: $lineItemId, quantity: $quantity, restock: $restock) {
    calculatedLineItem {
      id
      quantity
      editableQuantity
    }
    userErrors {
      field
      message
    }
  }
}";

    /// <summary>
    /// staffNote and notifyCustomer are nullable here; CommitOrderEditAsync still sends both, with
    /// an empty string in place of a null note.
    /// </summary>
    private string GetCommitOrderEditMutation()
        => @"
mutation CommitOrderEdit($calculatedOrderId: ID!, $notifyCustomer: Boolean, $staffNote: String) {
  orderEditCommit(id: $calculatedOrderId, notifyCustomer: $notifyCustomer, staffNote: $staffNote) {
    order {
      id
    }
    userErrors {
      field
      message
    }
  }
}";

    /// <summary>
    /// refunds(first: 250) is read so earlier refund notes can be compared. transactions are
    /// limited to the first 20, the same limit the import query uses.
    /// </summary>
    private string GetOrderRefundContextQuery()
        => @"
query OrderRefundContext($orderId: ID!) {
  order(id: $orderId) {
    totalOutstandingSet {
      shopMoney {
        amount
        currencyCode
      }
    }
    # The ORIGINAL goods value - unlike currentSubtotalPriceSet it does not move with returns or edits,
    # which makes it the stable denominator for a proportional shipping share across several returns.
    subtotalPriceSet {
      shopMoney {
        amount
        currencyCode
      }
    }
    totalShippingPriceSet {
      shopMoney {
        amount
        currencyCode
      }
    }
    transactions(first: 20) {
      id
      kind
      status
      gateway
      amountSet {
        shopMoney {
          amount
          currencyCode
        }
      }
    }
    # The notes of past refunds. A credit note carries no quantity and leaves no trace in order.returns,
    # so its own note is the only marker that tells a repeat run from a second credit note on the same
    # order. Verified readable at the shop on 29.09.2026 - refundCreate hands the text back unchanged.
    refunds(first: 250) {
      id
      note
    }
  }
}";

    /// <summary>
    /// $shipping is nullable, so when CreateRefundAsync leaves it out, no shipping refund is sent.
    /// $amount is the Money scalar that receives the invariant-culture string. The same orderId
    /// goes into both the refund input and its transaction.
    /// </summary>
    private string GetCreateRefundMutation()
        => @"
mutation CreateRefund($orderId: ID!, $note: String, $gateway: String!, $parentId: ID!, $amount: Money!,
                      $shipping: ShippingRefundInput) {
  refundCreate(input: {
    orderId: $orderId
    note: $note
    shipping: $shipping
    transactions: [{
      orderId: $orderId
      gateway: $gateway
      kind: REFUND
      parentId: $parentId
      amount: $amount
    }]
  }) {
    refund {
      id
      totalRefundedSet {
        shopMoney {
          amount
          currencyCode
        }
      }
      # The outcome of the money movement, which userErrors does NOT cover: measured 22.09.2026 on order
      # #1035, refundCreate answered with an empty userErrors list and a Refund whose transaction carried
      # status ERROR and totalRefunded 0.00. Without reading this back, a refund that never reached the
      # customer is indistinguishable from one that did.
      transactions(first: 10) {
        nodes {
          id
          kind
          status
        }
      }
    }
    userErrors {
      field
      message
    }
  }
}";

    /// <summary>
    /// The query lists fulfillments with each fulfillment line item's id, its per-shipment quantity
    /// and the order line id. It asks for up to 50 fulfillments and 250 lines per fulfillment.
    /// </summary>
    private string GetOrderFulfillmentLineItemsQuery()
        => @"
query OrderFulfillmentLineItems($orderId: ID!) {
  order(id: $orderId) {
    fulfillments(first: 50) {
      id
      status
      fulfillmentLineItems(first: 250) {
        nodes {
          id
          quantity
          lineItem {
            id
          }
        }
      }
    }
  }
}";

    /// <summary>
    /// The inline fragment on ReturnLineItem is needed because returnLineItems yields an interface
    /// type, and fields of the concrete type can only be selected through it. The query asks for up
    /// to 50 returns with 250 lines each.
    /// </summary>
    private string GetOrderReturnStateQuery()
        => @"
query OrderReturnState($orderId: ID!) {
  order(id: $orderId) {
    returnStatus
    returns(first: 50) {
      nodes {
        id
        status
        returnLineItems(first: 250) {
          nodes {
            id
            quantity
            processedQuantity
            unprocessedQuantity
            refundedQuantity
            returnReasonNote
            # Which of the two implementations this is. UnverifiedReturnLineItem carries NO reference to a
            # shipment line or an order line at all - measured 21.09.2026, its whole field list is
            # customerNote, id, processableQuantity, processedQuantity, quantity, refundableQuantity,
            # refundedQuantity, returnReasonDefinition, returnReasonNote, unitPrice, unprocessedQuantity.
            # Such a line therefore cannot be booked against an order line, and the transfer has to notice
            # that rather than count it as zero.
            __typename
            # fulfillmentLineItem sits on the concrete type only - ReturnLineItemType is an interface
            # whose other implementation (UnverifiedReturnLineItem) has no shipment line.
            ... on ReturnLineItem {
              fulfillmentLineItem {
                id
                lineItem {
                  id
                }
              }
            }
          }
        }
      }
    }
  }
}";

    /// <summary>
    /// The query has no variables. deleted is selected along with id and handle for up to 250
    /// definitions.
    /// </summary>
    private string GetReturnReasonDefinitionsQuery()
        => @"
query ReturnReasonDefinitions {
  returnReasonDefinitions(first: 250) {
    nodes {
      id
      handle
      deleted
    }
  }
}";

    /// <summary>
    /// The answer returns the new return's id, its status and its line items with unprocessed
    /// quantities. Those line item ids are the kind ProcessReturnAsync sends.
    /// </summary>
    private string GetCreateReturnMutation()
        => @"
mutation CreateReturn($orderId: ID!, $returnLineItems: [ReturnLineItemInput!]!) {
  returnCreate(returnInput: { orderId: $orderId, returnLineItems: $returnLineItems }) {
    return {
      id
      status
      returnLineItems(first: 250) {
        nodes {
          id
          quantity
          unprocessedQuantity
          ... on ReturnLineItem {
            fulfillmentLineItem {
              id
            }
          }
        }
      }
    }
    userErrors {
      field
      message
    }
  }
}";

    /// <summary>
    /// Every variable except $returnId is nullable in the declaration, although ProcessReturnAsync
    /// always sends all of them.
    /// </summary>
    private string GetProcessReturnMutation()
        => @"
mutation ProcessReturn($returnId: ID!, $returnLineItems: [ReturnProcessReturnLineItemInput!],
                       $notifyCustomer: Boolean, $note: String) {
  returnProcess(input: {
    returnId: $returnId
    returnLineItems: $returnLineItems
    notifyCustomer: $notifyCustomer
    note: $note
  }) {
    return {
      id
      status
    }
    userErrors {
      field
      message
    }
  }
}";

    /// <summary>
    /// No line items are passed to suggestedRefund; only refundShipping shapes the request.
    /// </summary>
    private string GetSuggestedRefundQuery()
        => @"
query SuggestedRefund($orderId: ID!, $refundShipping: Boolean) {
  order(id: $orderId) {
    suggestedRefund(refundShipping: $refundShipping) {
      amountSet {
        shopMoney {
          amount
          currencyCode
        }
      }
      shipping {
        maximumRefundableSet {
          shopMoney {
            amount
            currencyCode
          }
        }
      }
    }
  }
}";
}
