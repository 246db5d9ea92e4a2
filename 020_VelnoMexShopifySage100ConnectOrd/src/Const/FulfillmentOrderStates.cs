/*
 * Case-insensitive set of fulfillment order state names that are counted as open.
 */
namespace VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Const;

internal static class FulfillmentOrderStates
{
    public static readonly HashSet<string> Open = new(StringComparer.OrdinalIgnoreCase)
    {
        "OPEN",
        "IN_PROGRESS",
        "SCHEDULED",
        "ON_HOLD"
    };
}
