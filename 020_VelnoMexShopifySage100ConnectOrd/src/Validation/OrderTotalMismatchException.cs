/*
 * Declares the exception the total validation throws to reject an order, derived from
 * InvalidOperationException so catches of that base type also catch it.
 */
namespace VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Validation;

/// <summary>
/// Raised when an order's mapped document does not reconcile with the totals Shopify reports.
/// </summary>
/// <remarks>
/// The import relies on the line items as the sole source of truth: the ERP prices each position itself and cannot
/// represent amounts that are outside of a position. Rather than importing an order on an assumption, the order is
/// rejected.
/// </remarks>
public class OrderTotalMismatchException : InvalidOperationException
{
    public OrderTotalMismatchException(string message)
        : base(message)
    {
    }
}
