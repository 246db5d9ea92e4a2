namespace VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Processors;

/// <summary>One returned line item that cannot be recorded on the order.</summary>
internal sealed class UnattributableReturnException : Exception
{
    public UnattributableReturnException(string message)
        : base(message)
    {
    }
}
