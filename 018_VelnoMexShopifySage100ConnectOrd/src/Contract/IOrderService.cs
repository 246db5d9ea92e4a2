using System.Collections.Generic;
using VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Order;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Contract
{
    /// <summary>The order service that the SData service runs by class and method name.</summary>
    public interface IOrderService
    {
        IEnumerable<OrderResult> CreateOrders(IEnumerable<OrderRequest> orders);

        OrderResult CreateOrder(OrderRequest order);

        OrderResult UpdateOrder(OrderRequest order);

        OrderResult CancelOrder(OrderRequest order);

        IEnumerable<CustomerResult> CreateCustomers(IEnumerable<CustomerRequest> customers);

        CustomerResult CreateCustomer(CustomerRequest customer);

        CustomerResult UpdateCustomer(CustomerRequest customer);

        CustomerResult DeleteCustomer(CustomerRequest customer);
    }

    public interface IOrderProcessor
    {
        OrderResult ProcessOrder(OrderRequest order);
    }

    public interface ICustomerProcessor
    {
        CustomerResult ProcessCustomer(CustomerRequest customer);
    }

    /// <summary>Marks a payment extension that the extension composer exports.</summary>
    public interface IPaymentExtension
    {
    }

    /// <summary>Marks a hook that the extension composer exports.</summary>
    public interface IHookPoint
    {
    }
}
