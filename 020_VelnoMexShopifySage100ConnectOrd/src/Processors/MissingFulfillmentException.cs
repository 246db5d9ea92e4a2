/*
 * Exception subclass that only passes its message to Exception.
 */
namespace VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Processors;

internal sealed class MissingFulfillmentException : Exception
{
    public MissingFulfillmentException(string message) : base(message)
    {
    }
}
