using VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Order;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Contract;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping.Provider;
using Sagede.OfficeLine.Data.Entities.Main;
using Sagede.OfficeLine.Wawi.BelegEngine;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.OfficeLine.Contract
{
    /// <summary>Points at which an extension takes part in creating a sales document.</summary>
    public interface IOrderHooks : IHookPoint
    {
        void CreateOrder(OrderRequest order, Beleg beleg, out bool stop);

        void BeforeSave(OrderRequest order, Beleg beleg, out bool stop);

        void AfterSave(OrderRequest order, Beleg beleg);

        /// <returns>The document type to create, or <c>null</c> to leave it to the mapping.</returns>
        string GetOrderType(OrderRequest order);

        /// <returns><c>true</c> if the hook handled a position whose article was not found.</returns>
        bool ItemNotFound(OrderRequest order, OrderPosition position, BelegPosition belegPosition);

        void BeforeAddPosition(OrderRequest order, OrderPosition position, Beleg beleg, BelegPosition belegPosition, out bool addToBelegPositionen);

        void BeforeAddVouchers(OrderRequest order, Beleg beleg, Proxy mappingProviderProxy, out bool interrupted);

        void AfterAddVouchers(OrderRequest order, Beleg beleg, Proxy mappingProviderProxy, out bool interrupted);
    }

    /// <summary>Points at which an extension takes part in creating a customer account.</summary>
    public interface ICustomerHooks : IHookPoint
    {
        void BeforeSave(CustomerRequest customer, AdressenItem address, KontokorrentItem account);

        void AfterSave(CustomerRequest customer, AdressenItem address, KontokorrentItem account);
    }

    /// <summary>Processes the payment data of an order whose payment condition it serves.</summary>
    public interface IPaymentExtension : Core.Contract.IPaymentExtension
    {
        string PaymentCondition { get; }

        bool ProcessPaymentData(string paymentData, Beleg beleg, OrderRequest order);
    }
}
