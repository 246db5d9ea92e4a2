/*
 * The answers of the order mutations. Each container reports its payload's user errors, which the
 * response validator turns into an exception.
 */
using System.Text.Json.Serialization;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Base;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.General;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.OrderFulfillment;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Order;

/// <summary>
/// A mutation payload read for its user errors only.
/// </summary>
public class MutationPayloadDto : BaseMutationDto;

/// <summary>
/// The answer of fulfillmentCreateV2. The created fulfillment comes back in the same node shape the
/// fulfillment queries read.
/// </summary>
public class CreateFulfillmentWithEmptyTrackingData : BaseMutationContainerDto
{
    public FulfillmentPayloadDto? FulfillmentCreateV2 { get; init; }

    /// <summary>
    /// This is null both when the payload is missing and when it reports no errors.
    /// </summary>
    public override UserError[]? UserErrors => FulfillmentCreateV2?.UserErrors;
}

public class OrderFulfillmentTrackingInfoUpdateData : BaseMutationContainerDto
{
    public FulfillmentPayloadDto? FulfillmentTrackingInfoUpdate { get; init; }

    public override UserError[]? UserErrors => FulfillmentTrackingInfoUpdate?.UserErrors;
}

public class FulfillmentPayloadDto : BaseMutationDto
{
    public FulfillmentNodeDto? Fulfillment { get; init; }
}

/// <summary>
/// Mark-as-paid, tag adding and the quantity and commit steps of an order edit are read only for
/// their user errors, through MutationPayloadDto.
/// </summary>
public class OrderMarkAsPaidData : BaseMutationContainerDto
{
    public MutationPayloadDto? OrderMarkAsPaid { get; init; }

    public override UserError[]? UserErrors => OrderMarkAsPaid?.UserErrors;
}

public class TagsAddData : BaseMutationContainerDto
{
    public MutationPayloadDto? TagsAdd { get; init; }

    public override UserError[]? UserErrors => TagsAdd?.UserErrors;
}

public class OrderCancelData : BaseMutationContainerDto
{
    public OrderCancelPayloadDto? OrderCancel { get; init; }

    public override UserError[]? UserErrors => OrderCancel?.UserErrors;
}

/// <summary>
/// This payload does not derive from BaseMutationDto. It declares its own UserErrors, read from
/// orderCancelUserErrors, so the container can still report them like the others.
/// </summary>
public class OrderCancelPayloadDto
{
    /// <summary>
    /// Cancelling answers with a job; Done is false when the response omits it.
    /// </summary>
    public JobDto? Job { get; init; }

    [JsonPropertyName("orderCancelUserErrors")]
    public UserError[]? UserErrors { get; init; }
}

public class JobDto
{
    public string? Id { get; init; }
    public bool Done { get; init; }
}

public class OrderEditBeginData : BaseMutationContainerDto
{
    /// <summary>
    /// Of the three order edit steps, only the begin payload carries data: the calculated order
    /// with its Id and line items.
    /// </summary>
    public OrderEditBeginPayloadDto? OrderEditBegin { get; init; }

    public override UserError[]? UserErrors => OrderEditBegin?.UserErrors;
}

public class OrderEditBeginPayloadDto : BaseMutationDto
{
    public CalculatedOrderDto? CalculatedOrder { get; init; }
}

public class CalculatedOrderDto
{
    public string? Id { get; init; }
    public NodeList<CalculatedLineItemNode>? LineItems { get; init; }
}

public class OrderEditSetQuantityData : BaseMutationContainerDto
{
    public MutationPayloadDto? OrderEditSetQuantity { get; init; }

    public override UserError[]? UserErrors => OrderEditSetQuantity?.UserErrors;
}

public class OrderEditCommitData : BaseMutationContainerDto
{
    public MutationPayloadDto? OrderEditCommit { get; init; }

    public override UserError[]? UserErrors => OrderEditCommit?.UserErrors;
}

/// <summary>
/// Creating and processing a return share ReturnPayloadDto and read back the same ReturnNode.
/// </summary>
public class ReturnCreateData : BaseMutationContainerDto
{
    public ReturnPayloadDto? ReturnCreate { get; init; }

    public override UserError[]? UserErrors => ReturnCreate?.UserErrors;
}

public class ReturnProcessData : BaseMutationContainerDto
{
    public ReturnPayloadDto? ReturnProcess { get; init; }

    public override UserError[]? UserErrors => ReturnProcess?.UserErrors;
}

public class ReturnPayloadDto : BaseMutationDto
{
    public ReturnNode? Return { get; init; }
}
