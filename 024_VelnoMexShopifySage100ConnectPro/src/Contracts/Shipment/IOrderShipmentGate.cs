namespace VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Shipment;

/// <summary>
/// Release and hold-back decisions for order-fulfillment transmission.
/// </summary>
public interface IOrderShipmentGate
{
    /// <summary>
    /// Readable reason why a waiting document was NOT released.
    /// </summary>
    string BlockedReason { get; }

    /// <summary>
    /// Returns the subset of <paramref name="belege"/> whose matched fulfillment order(s)
    /// are cleared to transmit; everything else stays back for a later cycle.
    /// </summary>
    System.Threading.Tasks.Task<System.Collections.Generic.IReadOnlySet<OrderShipmentBeleg>> GetReleasedAsync(
        System.Collections.Generic.IReadOnlyCollection<OrderShipmentBeleg> belege,
        System.Threading.CancellationToken cancellationToken);
}
