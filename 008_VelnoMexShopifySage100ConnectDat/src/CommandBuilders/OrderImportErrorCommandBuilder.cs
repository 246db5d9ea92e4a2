using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.CommandBuilders;

/// <summary>
///     Builds the parameters for recording an order import error.
/// </summary>
public static class OrderImportErrorCommandBuilder
{
    private const int ShopifyOrderIdLength = 100;

    private const int OrderNameLength = 50;
    private const int FailedStepLength = 400;

    /// <summary>
    ///     Marks a trimmed value once it is past its limit, so a cut value does not read as a complete one.
    /// </summary>
    private const char TruncationMark = '…';

    /// <remarks>
    ///     Every column an operator keys a filter or a sort on is bounded; <c>Details</c> is passed through as it is.
    /// </remarks>
    public static IReadOnlyDictionary<string, object?> BuildRecordParameters(OrderImportError orderImportError)
    {
        return new Dictionary<string, object?>
        {
            ["ShopId"] = orderImportError.ShopId,
            ["ShopifyOrderId"] = Truncate(orderImportError.ShopifyOrderId, ShopifyOrderIdLength),
            ["OrderName"] = Truncate(orderImportError.OrderName, OrderNameLength),
            ["FailedStep"] = Truncate(orderImportError.FailedStep, FailedStepLength),
            ["Details"] = orderImportError.Details
        };
    }

    private static string? Truncate(string? value, int maxLength)
    {
        if (value is null || value.Length <= maxLength)
        {
            return value;
        }

        return value[..(maxLength - 1)] + TruncationMark;
    }
}
