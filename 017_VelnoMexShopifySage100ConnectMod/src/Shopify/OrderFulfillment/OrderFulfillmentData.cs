/*
 * The returns, refunds, order edits and fulfillment orders the order status processing reads back.
 */
using System.Text.Json.Serialization;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Base;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.General;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Order;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.OrderFulfillment;

/// <summary>
/// One return with its status and lines. The return mutations and the return state query both read
/// this shape.
/// </summary>
public class ReturnNode
{
    public string? Id { get; init; }
    public string? Status { get; init; }
    public NodeList<ReturnLineItemNode>? ReturnLineItems { get; init; }
}

public class ReturnLineItemNode
{
    public string? Id { get; init; }
    /// <summary>
    /// The four quantities are plain ints, so any the response omits read as 0.
    /// </summary>
    public int Quantity { get; init; }
    public int ProcessedQuantity { get; init; }
    public int UnprocessedQuantity { get; init; }
    public int RefundedQuantity { get; init; }
    public string? ReturnReasonNote { get; init; }

    /// <summary>
    /// __typename is read into TypeName, so the concrete kind of a return line can be told apart.
    /// </summary>
    [JsonPropertyName("__typename")]
    public string? TypeName { get; init; }

    /// <summary>
    /// The fulfillment line item links a return line back to the fulfilled quantity and its order
    /// line.
    /// </summary>
    public FulfillmentLineItemNode? FulfillmentLineItem { get; init; }
}

public class OrderRefundContextData
{
    public OrderRefundContextDto? Order { get; init; }
}

/// <summary>
/// The refund context of an order: amounts outstanding and paid, plus existing transactions and
/// refunds.
/// </summary>
public class OrderRefundContextDto
{
    public MoneyBag? TotalOutstandingSet { get; init; }
    public MoneyBag? SubtotalPriceSet { get; init; }
    public MoneyBag? TotalShippingPriceSet { get; init; }
    /// <summary>
    /// Here the transactions come as a plain list, while under RefundDto they come as a NodeList
    /// with nodes.
    /// </summary>
    public List<OrderTransaction>? Transactions { get; init; }
    public List<RefundDto>? Refunds { get; init; }
}

public class RefundDto
{
    public string? Id { get; init; }
    public string? Note { get; init; }
    public MoneyBag? TotalRefundedSet { get; init; }
    public NodeList<OrderTransaction>? Transactions { get; init; }
}

public class RefundCreateData : BaseMutationContainerDto
{
    public RefundCreatePayloadDto? RefundCreate { get; init; }

    /// <summary>
    /// This is null when the payload is missing or reports no errors.
    /// </summary>
    public override UserError[]? UserErrors => RefundCreate?.UserErrors;
}

public class RefundCreatePayloadDto : BaseMutationDto
{
    public RefundDto? Refund { get; init; }
}

public class CalculatedLineItemNode
{
    public string? Id { get; init; }
    public string? Sku { get; init; }
    public int Quantity { get; init; }
    /// <summary>
    /// EditableQuantity is read next to Quantity; both are 0 when omitted.
    /// </summary>
    public int EditableQuantity { get; init; }
}

public class FulfillmentOrderNode
{
    public string? Id { get; init; }
    public string? Status { get; init; }
    public NodeList<FulfillmentOrderLineItemNode>? LineItems { get; init; }
}

public class FulfillmentOrderLineItemNode
{
    public string? Id { get; init; }
    /// <summary>
    /// TotalQuantity and RemainingQuantity are read separately, so what is still open can be told
    /// from the whole.
    /// </summary>
    public int TotalQuantity { get; init; }
    public int RemainingQuantity { get; init; }
    public BaseDto? LineItem { get; init; }
}
