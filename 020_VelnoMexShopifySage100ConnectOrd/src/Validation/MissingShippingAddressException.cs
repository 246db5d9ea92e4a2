/*
 * Declares the exception for an order with goods but no shipping address, as an
 * InvalidOperationException.
 */
namespace VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Validation;

/// <summary>
/// Raised when an order carries purchased goods but no shipping address to deliver them to.
/// </summary>
public class MissingShippingAddressException : InvalidOperationException
{
    public MissingShippingAddressException(string message)
        : base(message)
    {
    }
}
