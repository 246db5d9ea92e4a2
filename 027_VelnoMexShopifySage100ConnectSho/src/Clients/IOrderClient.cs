/*
 * Client contract for order work in Shopify. It counts and pages orders matched by import
 * criteria, creates fulfillments and updates their tracking, and marks orders paid. It also
 * cancels and tags orders, edits quantities, and handles refunds and returns. Several operations
 * take more than one step. An edit begins on an order, quantities are set on the calculated order
 * it yields, and the edit is then committed. A return is created first and later processed by its
 * return id.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Order;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.OrderFulfillment;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Search;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;

public interface IOrderClient : IBaseClient
{
    /// <summary>
    /// Takes the same criteria type as GetImportOrdersAsync, so a count and the page run that
    /// follows can match the same orders.
    /// </summary>
    Task<OrderCountDto> GetOrderCountAsync(OrderImportCriteria criteria, CancellationToken cancellationToken);

    /// <summary>
    /// Returns one page of orders. The cursor from the previous page goes in afterCursor to
    /// continue. The metafield selection is optional and defaults to null.
    /// </summary>
    Task<OrderExportDto> GetImportOrdersAsync(
        OrderImportCriteria criteria,
        int ordersPerPage,
        string? afterCursor,
        CancellationToken cancellationToken,
        OrderMetafieldSelection? metafieldSelection = null);

    /// <summary>
    /// Takes a fulfillment order id with a carrier, a tracking number and a tracking Uri, and
    /// returns the same data type as CreateFulfillmentAsync.
    /// </summary>
    Task<CreateFulfillmentWithEmptyTrackingData> MarkOrderAsCreatedAsync(
        string fulfillmentOrderId,
        string carrier,
        string trackingNumber,
        Uri trackingUrl,
        CancellationToken cancellationToken);

    Task<FulfillmentDto> GetFulfillmentDataAsync(string orderId, CancellationToken cancellationToken);

    /// <summary>
    /// Accepts several tracking numbers for one fulfillment. notifyCustomer follows the token and
    /// defaults to false, so the customer is notified only when the caller asks for it.
    /// </summary>
    Task<OrderFulfillmentTrackingInfoUpdateData> UpdateTrackingDataAsync(
        string fulfillmentId,
        string carrier,
        IReadOnlyCollection<string> trackingNumbers,
        Uri trackingUrl,
        CancellationToken cancellationToken,
        bool notifyCustomer = false);

    Task<FulfillmentOrdersDto> GetFulfillmentOrdersAsync(string orderId, CancellationToken cancellationToken);

    /// <summary>
    /// Creates a fulfillment for the given fulfillment-order groups. Here the tracking values are
    /// optional strings, unlike the Uri taken by the two calls above, and every argument after the
    /// groups has a default.
    /// </summary>
    Task<CreateFulfillmentWithEmptyTrackingData> CreateFulfillmentAsync(
        IReadOnlyList<FulfillmentOrderGroupInput> groups,
        string? trackingCompany = null,
        string? trackingNumber = null,
        string? trackingUrl = null,
        bool notifyCustomer = false,
        CancellationToken cancellationToken = default);

    Task<OrderMarkAsPaidData> MarkOrderAsPaidAsync(string orderId, CancellationToken cancellationToken);

    /// <summary>
    /// Refund and restock are independent flags. The reason and the staff note are required
    /// strings.
    /// </summary>
    Task<OrderCancelData> CancelOrderAsync(
        string orderId,
        string reason,
        bool refund,
        bool restock,
        bool notifyCustomer,
        string staffNote,
        CancellationToken cancellationToken);

    Task<TagsAddData> AddOrderTagsAsync(string orderId, IReadOnlyList<string> tags, CancellationToken cancellationToken);

    Task<OrderEditBeginData> BeginOrderEditAsync(string orderId, CancellationToken cancellationToken);

    /// <summary>
    /// Works on the calculated order id and calculated line item id produced by
    /// BeginOrderEditAsync, not on the order's own ids. The change takes effect only once
    /// CommitOrderEditAsync runs.
    /// </summary>
    Task<OrderEditSetQuantityData> SetOrderEditQuantityAsync(
        string calculatedOrderId,
        string calculatedLineItemId,
        int quantity,
        CancellationToken cancellationToken);

    Task<OrderEditCommitData> CommitOrderEditAsync(
        string calculatedOrderId,
        bool notifyCustomer,
        string staffNote,
        CancellationToken cancellationToken);

    Task<OrderRefundContextData> GetOrderRefundContextAsync(string orderId, CancellationToken cancellationToken);

    /// <summary>
    /// parentTransactionId may be null. The refund amount and the shipping amount are passed as
    /// separate decimals.
    /// </summary>
    Task<RefundCreateData> CreateRefundAsync(
        string orderId,
        string gateway,
        string? parentTransactionId,
        decimal amount,
        decimal shippingAmount,
        string note,
        CancellationToken cancellationToken);

    Task<OrderFulfillmentLineItemsData> GetOrderFulfillmentLineItemsAsync(string orderId, CancellationToken cancellationToken);

    Task<OrderReturnStateData> GetOrderReturnStateAsync(string orderId, CancellationToken cancellationToken);

    Task<ReturnReasonDefinitionsData> GetReturnReasonDefinitionsAsync(CancellationToken cancellationToken);

    /// <summary>
    /// returnReasonDefinitionId may be null. The id of the created return is what
    /// ProcessReturnAsync later takes as returnId.
    /// </summary>
    Task<ReturnCreateData> CreateReturnAsync(
        string orderId,
        IReadOnlyList<ReturnLineInput> lines,
        string? returnReasonDefinitionId,
        string note,
        CancellationToken cancellationToken);

    Task<ReturnProcessData> ProcessReturnAsync(
        string returnId,
        IReadOnlyList<ReturnProcessLineInput> lines,
        bool notifyCustomer,
        string note,
        CancellationToken cancellationToken);

    /// <summary>
    /// refundShipping chooses whether the suggested refund also covers shipping.
    /// </summary>
    Task<SuggestedRefundData> GetSuggestedRefundAsync(string orderId, bool refundShipping, CancellationToken cancellationToken);
}
