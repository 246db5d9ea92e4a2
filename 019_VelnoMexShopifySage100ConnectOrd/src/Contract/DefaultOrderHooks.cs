using VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Order;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping.Provider;
using Sagede.OfficeLine.Wawi.BelegEngine;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.OfficeLine.Contract
{
    /// <summary>
    /// The behaviour without extensions: every position is added, nothing stops or interrupts the
    /// document, the document type is left to the mapping and an unknown article stays unhandled.
    /// </summary>
    public class DefaultOrderHooks : IOrderHooks
    {
        public void CreateOrder(OrderRequest order, Beleg beleg, out bool stop) => stop = false;

        public void BeforeSave(OrderRequest order, Beleg beleg, out bool stop) => stop = false;

        public void AfterSave(OrderRequest order, Beleg beleg)
        {
        }

        public string GetOrderType(OrderRequest order) => null;

        public bool ItemNotFound(OrderRequest order, OrderPosition position, BelegPosition belegPosition) => false;

        public void BeforeAddPosition(OrderRequest order, OrderPosition position, Beleg beleg, BelegPosition belegPosition, out bool addToBelegPositionen) => addToBelegPositionen = true;

        public void BeforeAddVouchers(OrderRequest order, Beleg beleg, Proxy mappingProviderProxy, out bool interrupted) => interrupted = false;

        public void AfterAddVouchers(OrderRequest order, Beleg beleg, Proxy mappingProviderProxy, out bool interrupted) => interrupted = false;
    }
}
