/*
 * Contract that exposes a gateway name and returns a refined payment method string for a
 * transaction.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Order;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Model.Sdk.Contracts
{
    public interface IPaymentMethodRefiner
    {
        string Gateway { get; }
        string Refine(OrderTransaction transaction, string method);
    }
}
