/*
 * Implements IOrderService by sending each order or customer request to a processor that a
 * subclass builds over a fresh IOfficeLine instance, which is disposed after that request.
 * Subclasses supply the processors, the IOfficeLine data and the setting manager through the
 * abstract factory methods. Order requests run inside an OrderErrorScope and an
 * AdditionalFieldOutcomeScope, and whatever those scopes collected while the processor ran is
 * copied onto the OrderResult. Customer requests run without these scopes, so their results carry
 * no collected details.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Order;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Contract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core
{
    public abstract class OrderServiceBase : IOrderService
    {
        private const string LBSysEventsAppenderName = "LBSysEventsAppender";

        /// <summary>
        /// Konkrete Implementierung des Order-Processor
        /// </summary>
        /// <returns>Order-Processor</returns>
        protected abstract IOrderProcessor CreateOrderProcessor(IOfficeLine officeLineData);

        /// <summary>
        /// Konkrete Implementierung des Kunden-Processor
        /// </summary>
        /// <returns>Kunden-Processor</returns>
        protected abstract ICustomerProcessor CreateCustomerProcessor(IOfficeLine officeLineData);

        /// <summary>
        /// Konkrete Implementierung des OfficeLine-Data
        /// </summary>
        /// <returns>OfficeLine-Data</returns>
        protected abstract IOfficeLine CreateOfficeLineData();

        /// <summary>
        /// Konkrete Implementierung des Setting-Manager
        /// </summary>
        /// <returns>Setting-Manager</returns>
        protected abstract SettingManagerBase SettingManager(short shopId);


        private static Assembly _instanceAssembly => Assembly.GetCallingAssembly();

        #region Order

        /// <summary>
        /// Select is lazy: no order is processed until the caller enumerates the result.
        /// Enumerating it twice processes every order twice, each time with its own scopes and
        /// IOfficeLine instance.
        /// </summary>
        public IEnumerable<OrderResult> CreateOrders(IEnumerable<OrderRequest> orders)
        {
            return orders.Select(order => ExecuteOrderProcessor(order.ShopId, (x) => x.ProcessOrder(order)));
        }

        public OrderResult CreateOrder(OrderRequest order)
        {
            return ExecuteOrderProcessor(order.ShopId, (x) => x.ProcessOrder(order));
        }

        public OrderResult UpdateOrder(OrderRequest order)
        {
            return ExecuteOrderProcessor<OrderResult>(order.ShopId, (x) =>
            {
                throw new NotImplementedException();
            });
        }

        public OrderResult CancelOrder(OrderRequest order)
        {
            return ExecuteOrderProcessor<OrderResult>(order.ShopId, (x) =>
            {
                throw new NotImplementedException();
            });
        }

        public IEnumerable<CustomerResult> CreateCustomers(IEnumerable<VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Order.CustomerRequest> customers)
        {
            // ToList forces every customer to be processed here, one after another in sequence
            // order, before the method returns.
            return customers.Select(customer => ExecuteCustomerProcessor(customer.ShopId, (x) => x.ProcessCustomer(customer))).ToList();

        }

        public CustomerResult CreateCustomer(VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Order.CustomerRequest customer)
        {
            return ExecuteCustomerProcessor(customer.ShopId, (x) => x.ProcessCustomer(customer));
        }

        public CustomerResult UpdateCustomer(CustomerRequest customer)
        {
            return ExecuteOrderProcessor<CustomerResult>(customer.ShopId, (x) =>
            {
                throw new NotImplementedException();
            });
        }

        public CustomerResult DeleteCustomer(CustomerRequest customer)
        {
            return ExecuteOrderProcessor<CustomerResult>(customer.ShopId, (x) =>
            {
                throw new NotImplementedException();
            });
        }

        #endregion

        /// <summary>
        /// Each call gets fresh scopes, so details collected for one order never carry into the
        /// next. The three usings dispose in reverse order: the IOfficeLine instance first, then
        /// the outcome scope, then the error scope.
        /// </summary>
        private T ExecuteOrderProcessor<T>(short shopId, Func<IOrderProcessor, T> execute)
        {
            using (var detailScope = OrderErrorScope.Begin())
            using (var additionalOutcomeScope = AdditionalFieldOutcomeScope.Begin())
            using (var officeLineData = CreateOfficeLineData())
            {

                var processor = CreateOrderProcessor(officeLineData);

                // This invocation is the window in which any Logger.Warn or Logger.Error call made
                // by the processor feeds OrderErrorScope.Capture.
                var executionResult = execute.Invoke(processor);

                // Collected is read while the scopes are still open. A result type other than
                // OrderResult is returned without details. An exception from the processor
                // propagates only after all three usings have been disposed.
                if (executionResult is OrderResult result)
                {
                    result.Details = detailScope.Collected;
                    result.AdditionalFieldOutcomes = additionalOutcomeScope.Collected;
                }

                return executionResult;
            }
        }

        private T ExecuteCustomerProcessor<T>(short shopId, Func<ICustomerProcessor, T> execute)
        {
            using (var officeLineData = CreateOfficeLineData())
            {
                var processor = CreateCustomerProcessor(officeLineData);
                return execute.Invoke(processor);
            }

        }
    }
}
