/*
 * The answers of the order count and the paged order import query, read with the field names the
 * documents select.
 */
using System.Text.Json.Serialization;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.General;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Order;

/// <summary>
/// The order count answer nests the count object under OrdersCount.
/// </summary>
public class OrderCountDto
{
    public OrdersCountDto? OrdersCount { get; init; }
}

public class OrdersCountDto
{
    /// <summary>
    /// The count is a long; Precision is kept as the raw string the response sends.
    /// </summary>
    public long Count { get; init; }

    public string? Precision { get; init; }
}

public class OrderExportDto
{
    public OrderConnectionDto? Orders { get; init; }
}

/// <summary>
/// One page of orders: edges carry the orders, and PageInfo decides whether another page is
/// fetched.
/// </summary>
public class OrderConnectionDto
{
    public List<OrderEdgeDto>? Edges { get; init; }

    public PageInfo? PageInfo { get; init; }
}

public class OrderEdgeDto
{
    /// <summary>
    /// The cursor of an edge marks that order's position for paging.
    /// </summary>
    public string? Cursor { get; init; }

    public OrderNode? Node { get; init; }
}

public class OrderNode
{
    public string? Id { get; init; }
    public string? Name { get; init; }
    /// <summary>
    /// The timestamps are nullable, so an order without them reads as null rather than
    /// DateTime.MinValue.
    /// </summary>
    public DateTime? CreatedAt { get; init; }
    public DateTime? UpdatedAt { get; init; }
    public string? DisplayFinancialStatus { get; init; }
    public string? CurrencyCode { get; init; }
    public string[]? Tags { get; init; }
    public string? Note { get; init; }

    /// <summary>
    /// The response field customerLocale is read into Locale, which is separate from the customer's
    /// own Locale on OrderCustomerDto.
    /// </summary>
    [JsonPropertyName("customerLocale")]
    public string? Locale { get; init; }

    public MetafieldConnectionDto? Metafields { get; init; }
    public List<string>? PaymentGatewayNames { get; init; }
    public List<OrderTransaction>? Transactions { get; init; }
    public OrderCustomerDto? Customer { get; init; }
    public FulfillmentOrderConnectionDto? FulfillmentOrders { get; init; }
    public MoneyBag? CurrentSubtotalPriceSet { get; init; }
    public MoneyBag? CurrentTotalPriceSet { get; init; }
    public MoneyBag? CurrentTotalTaxSet { get; init; }
    public MoneyBag? SubtotalPriceSet { get; init; }
    public MoneyBag? TotalDiscountsSet { get; init; }
    /// <summary>
    /// TaxesIncluded and TaxExempt are plain bools, so an omitted value reads as false.
    /// </summary>
    public bool TaxesIncluded { get; init; }
    public bool TaxExempt { get; init; }
    /// <summary>
    /// Line items and shipping lines are read through nodes; the generic NodeList serves both.
    /// </summary>
    public NodeList<LineItemNode>? LineItems { get; init; }
    public MoneyBag? CurrentShippingPriceSet { get; init; }
    public NodeList<ShippingLineNode>? ShippingLines { get; init; }
    public OrderAddressDto? ShippingAddress { get; init; }
    public OrderAddressDto? BillingAddress { get; init; }
}

/// <summary>
/// A connection read through its nodes.
/// </summary>
public class NodeList<T>
{
    /// <summary>
    /// This stays null, not empty, when the response has no nodes field.
    /// </summary>
    public List<T>? Nodes { get; init; }
}

public class OrderCustomerDto
{
    public string? Id { get; init; }
    public string? FirstName { get; init; }
    public string? LastName { get; init; }
    public string? Locale { get; init; }
    public EmailAddressDto? DefaultEmailAddress { get; init; }
    /// <summary>
    /// The customer's metafields use the same connection type as the order's, so both are read the
    /// same way.
    /// </summary>
    public MetafieldConnectionDto? Metafields { get; init; }
}

public class EmailAddressDto
{
    public string? EmailAddress { get; init; }
}

public class OrderAddressDto
{
    public string? FirstName { get; init; }
    public string? LastName { get; init; }
    public string? Company { get; init; }
    public string? Address1 { get; init; }
    public string? Address2 { get; init; }
    public string? City { get; init; }
    public string? Province { get; init; }
    public string? ProvinceCode { get; init; }
    public string? Zip { get; init; }
    public string? Country { get; init; }
    public string? CountryCodeV2 { get; init; }
    public string? Phone { get; init; }
}

public class OrderTransaction
{
    public string? Id { get; init; }
    public string? PaymentId { get; init; }
    public string? Kind { get; init; }
    public string? Status { get; init; }
    public string? Gateway { get; init; }
    public string? FormattedGateway { get; init; }
    public MoneyBag? AmountSet { get; init; }
    /// <summary>
    /// The details are read into one class whatever the concrete type; fields that type lacks stay
    /// null.
    /// </summary>
    public PaymentDetailsUnion? PaymentDetails { get; init; }
    /// <summary>
    /// The receipt is kept as the raw JSON string and is not parsed further here.
    /// </summary>
    public string? ReceiptJson { get; init; }
}

/// <summary>
/// The payment details of a transaction; each concrete type fills the fields it has.
/// </summary>
public class PaymentDetailsUnion
{
    public string? PaymentMethodName { get; init; }
    public string? Wallet { get; init; }
}

/// <summary>
/// Unlike the plain NodeList, this connection also carries PageInfo, so fulfillment orders can be
/// paged.
/// </summary>
public class FulfillmentOrderConnectionDto
{
    public List<FulfillmentOrder>? Nodes { get; init; }
    public PageInfo? PageInfo { get; init; }
}

public class FulfillmentOrder
{
    public string? Id { get; init; }
    public string? Status { get; init; }
    public DeliveryMethodDto? DeliveryMethod { get; init; }
    public FulfillmentOrderAssignedLocation? AssignedLocation { get; init; }
}

public class DeliveryMethodDto
{
    public string? MethodType { get; init; }
}

public class FulfillmentOrderAssignedLocation
{
    public string? Name { get; init; }
    public string? Address1 { get; init; }
    public string? Address2 { get; init; }
    public string? City { get; init; }
    public string? Zip { get; init; }
    public string? CountryCode { get; init; }
}

public class MetafieldConnectionDto
{
    public List<MetafieldNodeDto>? Nodes { get; init; }
}

/// <summary>
/// A metafield read from a connection's nodes. Its computed qualified key joins namespace and key
/// with a dot, so namespace "custom" and key "note" give "custom.note", and a null namespace gives
/// ".note". The serializer skips that computed key.
/// </summary>
public class MetafieldNodeDto
{
    public string? Namespace { get; init; }
    public string? Key { get; init; }
    public string? Value { get; init; }
    public string? Type { get; init; }

    /// <summary>
    /// "namespace.key", the name a metafield is configured and reported under.
    /// </summary>
    [JsonIgnore]
    public string QualifiedKey => $"{Namespace}.{Key}";
}
