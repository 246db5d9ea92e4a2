/*
 * Resolves each OrderStatusKind to the dbo view its rows are read from and to the column names
 * that view is expected to provide. Both switches throw ArgumentOutOfRangeException for a value
 * outside the six kinds, so a new kind needs an arm in each. HasOrderPosition derives its answer
 * from the column lists, while SupportsManualRequeue only compares the kind with Credit and never
 * looks at them.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.ManualSync;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Const;

/// Zugriff auf die Bestellstatus-Views: eine je Status-Satzart.
public static class OrderStatusViews
{
    /// <summary>
    /// HasOrderPosition searches these arrays for the exact, case-sensitive name "OrderPositionId".
    /// As a result Fulfillment, PartialCancellation and Return count as per-position kinds, while
    /// Cancellation, Credit and Payment do not.
    /// </summary>
    private static readonly string[] FulfillmentColumns    = ["ShopId", "OrderId", "StatusType", "OrderPositionId", "Quantity", "DeliveryDocId"];
    private static readonly string[] CancellationColumns   = ["ShopId", "OrderId", "StatusType", "Reason"];
    private static readonly string[] PartialCancellationColumns = ["ShopId", "OrderId", "StatusType", "OrderPositionId", "Quantity", "Reason"];
    private static readonly string[] ReturnColumns         = ["ShopId", "OrderId", "StatusType", "OrderPositionId", "Quantity", "Reason"];
    private static readonly string[] CreditColumns         = ["ShopId", "OrderId", "StatusType", "Reason", "RefundAmount"];
    private static readonly string[] PaymentColumns        = ["ShopId", "OrderId", "StatusType"];

    /// <summary>
    /// The returned names already carry the [dbo] schema and square brackets.
    /// </summary>
    public static string GetViewName(OrderStatusKind kind) => kind switch
    {
        OrderStatusKind.Fulfillment        => "[dbo].[SC_vwData_Fulfillment]",
        OrderStatusKind.Cancellation        => "[dbo].[SC_vwData_OrderCancellation]",
        OrderStatusKind.PartialCancellation => "[dbo].[SC_vwData_OrderPartialCancellation]",
        OrderStatusKind.Return              => "[dbo].[SC_vwData_OrderReturn]",
        OrderStatusKind.Credit              => "[dbo].[SC_vwData_OrderCredit]",
        OrderStatusKind.Payment             => "[dbo].[SC_vwData_OrderPayment]",
        _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, "Unknown order status kind.")
    };

    /// <summary>
    /// Example: Credit gives five names ending in RefundAmount, the only list that carries an
    /// amount. Payment gives just the three key columns shared by every kind.
    /// </summary>
    public static IReadOnlyList<string> GetColumns(OrderStatusKind kind) => kind switch
    {
        OrderStatusKind.Fulfillment        => FulfillmentColumns,
        OrderStatusKind.Cancellation        => CancellationColumns,
        OrderStatusKind.PartialCancellation => PartialCancellationColumns,
        OrderStatusKind.Return              => ReturnColumns,
        OrderStatusKind.Credit              => CreditColumns,
        OrderStatusKind.Payment             => PaymentColumns,
        _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, "Unknown order status kind.")
    };

    /// Der manuelle Re-Queue bedient alle Status-Satzarten außer Gutschriften.
    public static bool SupportsManualRequeue(OrderStatusKind kind)
        => kind != OrderStatusKind.Credit;

    /// Ob der Status je Position gilt (mit OrderPositionId).
    public static bool HasOrderPosition(OrderStatusKind kind)
        => GetColumns(kind).Contains("OrderPositionId");
}
