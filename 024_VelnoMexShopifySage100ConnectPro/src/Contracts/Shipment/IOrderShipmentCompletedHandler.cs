namespace VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Shipment;

/// <summary>
/// Reacts once a waiting order-fulfillment transmission succeeded.
/// </summary>
public interface IOrderShipmentCompletedHandler
{
    System.Threading.Tasks.Task OnTransmittedAsync(
        OrderShipmentBeleg beleg,
        System.Threading.CancellationToken cancellationToken);
}
