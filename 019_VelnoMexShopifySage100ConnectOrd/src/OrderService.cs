/*
 * Plugs the OfficeLine implementations into OrderServiceBase: each factory override returns a new
 * OrderProcessor, CustomerProcessor or OfficeLineData. Per-shop settings come from this
 * namespace's SettingManager.
 */
using VelnoMex.Shopify.Sage100Connect.OrderService.Core;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Contract;
using VelnoMex.Shopify.Sage100Connect.OrderService.OfficeLine.OrderProcessing;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.OfficeLine
{
    public class OrderService : OrderServiceBase
    {
        protected override IOrderProcessor CreateOrderProcessor(IOfficeLine officeLineData)
        {
            return new OrderProcessor(officeLineData);
        }

        protected override ICustomerProcessor CreateCustomerProcessor(IOfficeLine officeLineData)
        {
            return new CustomerProcessor(officeLineData);
        }

        protected override IOfficeLine CreateOfficeLineData()
        {
            return new OfficeLineData();
        }

        protected override SettingManagerBase SettingManager(short shopId)
        {
            // The class is qualified with the namespace because this method is itself named
            // SettingManager.
            return OfficeLine.SettingManager.Instance(shopId);
        }
    }
}
