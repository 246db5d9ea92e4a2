/*
 * The answers of the order status queries (fulfillments, fulfillment orders, returns, return reasons,
 * suggested refund), read with the field names the documents select.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.General;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.OrderFulfillment;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Order;

/// <summary>
/// The fulfillments query answer: the order, and under it its fulfillments.
/// </summary>
public class FulfillmentDto
{
    public FulfillmentOrderRefDto? Order { get; init; }
}

/// <summary>
/// This shape is shared with OrderFulfillmentLineItemsData, so both answers are read the same way.
/// </summary>
public class FulfillmentOrderRefDto
{
    public string? Id { get; init; }
    public List<FulfillmentNodeDto>? Fulfillments { get; init; }
}

public class FulfillmentNodeDto
{
    public string? Id { get; init; }
    public string? Status { get; init; }
    /// <summary>
    /// DateTimeOffset keeps the offset the timestamp carries.
    /// </summary>
    public DateTimeOffset? CreatedAt { get; init; }
    /// <summary>
    /// A fulfillment can carry several tracking entries, so they are held in a list.
    /// </summary>
    public List<TrackingInfoDto>? TrackingInfo { get; init; }
    public NodeList<FulfillmentLineItemNode>? FulfillmentLineItems { get; init; }
}

public class TrackingInfoDto
{
    public string? Company { get; init; }
    public string? Number { get; init; }
    public string? Url { get; init; }
}

/// <summary>
/// Quantity reads as 0 when omitted; the line item is read as a BaseDto reference.
/// </summary>
public class FulfillmentLineItemNode
{
    public string? Id { get; init; }
    public int Quantity { get; init; }
    public BaseDto? LineItem { get; init; }
}

public class FulfillmentOrdersDto
{
    public FulfillmentOrdersOrderDto? Order { get; init; }
}

public class FulfillmentOrdersOrderDto
{
    public string? Id { get; init; }
    /// <summary>
    /// The fulfillment orders are read through nodes, each with its own line items.
    /// </summary>
    public NodeList<FulfillmentOrderNode>? FulfillmentOrders { get; init; }
}

public class OrderFulfillmentLineItemsData
{
    public FulfillmentOrderRefDto? Order { get; init; }
}

public class OrderReturnStateData
{
    public OrderReturnStateOrderDto? Order { get; init; }
}

public class OrderReturnStateOrderDto
{
    /// <summary>
    /// The order's return status is kept as the raw string, next to the individual returns.
    /// </summary>
    public string? ReturnStatus { get; init; }
    public NodeList<ReturnNode>? Returns { get; init; }
}

public class ReturnReasonDefinitionsData
{
    public NodeList<ReturnReasonDefinitionDto>? ReturnReasonDefinitions { get; init; }
}

public class ReturnReasonDefinitionDto
{
    public string? Id { get; init; }
    public string? Handle { get; init; }
    /// <summary>
    /// Deleted definitions are still listed and only flagged, so a lookup has to check this flag.
    /// </summary>
    public bool Deleted { get; init; }
}

public class SuggestedRefundData
{
    public SuggestedRefundOrderDto? Order { get; init; }
}

public class SuggestedRefundOrderDto
{
    public SuggestedRefundDto? SuggestedRefund { get; init; }
}

/// <summary>
/// The suggested refund gives the total amount and, separately, the most that can be refunded for
/// shipping.
/// </summary>
public class SuggestedRefundDto
{
    public MoneyBag? AmountSet { get; init; }
    public SuggestedRefundShippingDto? Shipping { get; init; }
}

public class SuggestedRefundShippingDto
{
    public MoneyBag? MaximumRefundableSet { get; init; }
}
