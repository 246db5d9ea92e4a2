/*
 * Sends order and customer operations to a remote service through a per-shop SData client, in two
 * steps: prepare an execute-method request, then run it. Every call names the same service,
 * extension folder and class, and passes the shop id and _uniqueIdentifier. Batch methods group
 * their inputs by ShopId and make one remote call per shop. Single-item methods make one call.
 * When preparation returns null or the remote side returns null, the methods do not throw: batch
 * methods build a failure result per input, and single methods return a default result object.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Order;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging;
using VelnoMex.Shopify.Sage100Connect.OrderService.SData.Standard.Sdk.Models;
using Sage100Connect.OrderService.SData.Sdk.Contracts;
using System.Text.Json;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Client
{
    internal class OrderServiceClient
    {
        /// <summary>
        /// Asked for a client on every step, so most methods request two clients per call (one to
        /// prepare, one to execute); UpdateCustomerAsync reuses a single one.
        /// </summary>
        private readonly ISDataClientFactory _sDataClientFactory;
        private const string OrderService = "OrderService";
        private const string OrderServiceExtensionFolder = "OrderServiceExtensions";
        private const string OrderServiceClassName = "VelnoMex.Shopify.Sage100Connect.OrderService.OfficeLine.OrderService";
        /// <summary>
        /// Generated once per instance, so every request sent by one client instance carries the
        /// same identifier and separate instances carry different ones.
        /// </summary>
        private readonly string _uniqueIdentifier = Guid.NewGuid().ToString();

        public OrderServiceClient(ISDataClientFactory sDataClientFactory)
        {
            _sDataClientFactory = sDataClientFactory;
        }

        /// <summary>
        /// Results come back shop group by shop group, in the order each shop id first appears. For
        /// example, inputs for shops 1, 2, 1 yield shop 1's results before shop 2's. Empty input
        /// gives an empty list.
        /// </summary>
        public async Task<IEnumerable<OrderResult>> CreateOrdersAsync(IEnumerable<OrderRequest> orderRequests)
        {
            List<OrderResult> res = [];
            foreach (IGrouping<short, OrderRequest> groupedOrderRequest in orderRequests.GroupBy(x => x.ShopId))
            {
                // The whole group goes to the remote CreateOrders method as one array payload, so
                // one call covers all orders of a shop.
                ExecuteMethodRequest? request = await _sDataClientFactory.CreateSDataClient(groupedOrderRequest.Key)
                    .CreateExecuteMethodRequestAsync<OrderRequest[]>(OrderService, OrderServiceExtensionFolder, _uniqueIdentifier, groupedOrderRequest.Key, OrderServiceClassName, nameof(OrderServiceExecuteableMethods.CreateOrders), groupedOrderRequest.ToArray());

                // A null request means the call could not be prepared for this shop. Each order in
                // the group still gets a Failed result, so the caller sees one entry per input
                // order.
                if (request == null)
                {
                    foreach (OrderRequest orderRequest in groupedOrderRequest)
                    {
                        res.Add(new OrderResult()
                        {
                            OrderId = orderRequest.OrderId,
                            OrderStatus = OrderStatus.Failed,
                            Success = false,
                            Message = "In [OrderServiceClient.CreateOrderAsync]: Order creation failed. Could not create ExecuteMethodRequest. Maybe SData-Connection failed."
                        });
                    }
                    // Moves on to the next shop, so one shop's failed preparation does not stop
                    // the others.
                    continue;
                }

                // The list's count and order are whatever the remote side returns; nothing here
                // checks them against the group sent.
                List<OrderResult>? response = await _sDataClientFactory.CreateSDataClient(groupedOrderRequest.Key)
                    .ExecuteMethodAsync<List<OrderResult>>(request);

                // Only a null response is replaced by per-order failure results; an empty list is
                // added as is.
                res.AddRange(response ?? groupedOrderRequest.Select(orderRequest => new OrderResult()
                {
                    OrderId = orderRequest.OrderId,
                    OrderStatus = OrderStatus.Failed,
                    Success = false,
                    Message = "In [OrderServiceClient.CreateOrdersAsync]: The Sage AppServer returned no result for the order creation."
                }).ToList());
            }
            return res;
        }

        /// <summary>
        /// Returns the remote result unchanged when there is one. Otherwise it returns a fresh
        /// OrderResult with only Message set, leaving every other field at its default.
        /// </summary>
        public async Task<OrderResult> CreateOrderAsync(OrderRequest orderRequest)
        {
            OrderResult res = new OrderResult();
            ExecuteMethodRequest? request = await _sDataClientFactory.CreateSDataClient(orderRequest.ShopId)
                .CreateExecuteMethodRequestAsync<OrderRequest>(OrderService, OrderServiceExtensionFolder, _uniqueIdentifier, orderRequest.ShopId, OrderServiceClassName, nameof(OrderServiceExecuteableMethods.CreateOrder), orderRequest);

            if (request == null)
            {
                VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging.Logger.Error("OrderServiceClient", "CreateOrderAsync", "Could not create ExecuteMethodRequest.", null);
                // The message points to log entries written before this one, so the failure's
                // cause must be read from the earlier log lines.
                res.Message = "The call could not even be prepared - the Sage AppServer did not answer the version request, or its assemblies could not be resolved. Details in the log entries directly above this one.";
                return res;
            }
            OrderResult? response = await _sDataClientFactory.CreateSDataClient(orderRequest.ShopId)
                .ExecuteMethodAsync<OrderResult>(request);

            if (response != null)
                return response;

            res.Message = "The Sage AppServer returned no result for the document creation. Details in the log entries directly above this one.";
            return res;
        }

        /// <summary>
        /// Both failure paths return a default OrderResult with no message. The caller cannot tell
        /// a failed preparation from an empty remote answer, except through the log entry written
        /// on the first path.
        /// </summary>
        public async Task<OrderResult> UpdateOrderAsync(OrderRequest orderRequest)
        {
            OrderResult res = new OrderResult();
            ExecuteMethodRequest? request = await _sDataClientFactory.CreateSDataClient(orderRequest.ShopId)
                .CreateExecuteMethodRequestAsync<OrderRequest>(OrderService, OrderServiceExtensionFolder, _uniqueIdentifier, orderRequest.ShopId, OrderServiceClassName, nameof(OrderServiceExecuteableMethods.UpdateOrder), orderRequest);

            if (request == null)
            {
                VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging.Logger.Error("OrderServiceClient", "CreateOrderAsync", "Could not create ExecuteMethodRequest.", null);
                return res;
            }
            return await _sDataClientFactory.CreateSDataClient(orderRequest.ShopId)
                .ExecuteMethodAsync<OrderResult>(request) ?? res;
        }

        /// <summary>
        /// Same pattern as UpdateOrderAsync, but it calls the remote CancelOrder method.
        /// </summary>
        public async Task<OrderResult> CancelOrderAsync(OrderRequest orderRequest)
        {
            OrderResult res = new OrderResult();
            ExecuteMethodRequest? request = await _sDataClientFactory.CreateSDataClient(orderRequest.ShopId)
                .CreateExecuteMethodRequestAsync<OrderRequest>(OrderService, OrderServiceExtensionFolder, _uniqueIdentifier, orderRequest.ShopId, OrderServiceClassName, nameof(OrderServiceExecuteableMethods.CancelOrder), orderRequest);

            if (request == null)
            {
                VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging.Logger.Error("OrderServiceClient", "CreateOrderAsync", "Could not create ExecuteMethodRequest.", null);
                return res;
            }
            return await _sDataClientFactory.CreateSDataClient(orderRequest.ShopId)
                .ExecuteMethodAsync<OrderResult>(request) ?? res;
        }

        /// <summary>
        /// Works like CreateOrdersAsync, grouping by ShopId and sending one array per shop. It also
        /// writes an error log entry when a shop's request cannot be prepared.
        /// </summary>
        public async Task<IEnumerable<CustomerResult>> CreateCustomersAsync(IEnumerable<CustomerRequest> customerRequests)
        {
            List<CustomerResult> res = [];
            foreach (IGrouping<short, CustomerRequest> groupedCustomerRequest in customerRequests.GroupBy(x => x.ShopId))
            {
                ExecuteMethodRequest? request = await _sDataClientFactory.CreateSDataClient(groupedCustomerRequest.Key)
                    .CreateExecuteMethodRequestAsync<CustomerRequest[]>(OrderService, OrderServiceExtensionFolder, _uniqueIdentifier, groupedCustomerRequest.Key, OrderServiceClassName, nameof(OrderServiceExecuteableMethods.CreateCustomers), groupedCustomerRequest.ToArray());

                if (request == null)
                {
                    VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging.Logger.Error("OrderServiceClient", "CreateOrderAsync", "Could not create ExecuteMethodRequest.", null);
                    // One failure result per customer of the group keeps the output aligned
                    // one-to-one with the inputs of a failed shop.
                    res.AddRange(groupedCustomerRequest.Select(customerRequest => new CustomerResult()
                    {
                        CustomerId = customerRequest.CustomerId,
                        Success = false,
                        Message = "In [OrderServiceClient.CreateCustomersAsync]: Customer creation failed. Could not create ExecuteMethodRequest. Maybe SData-Connection failed."
                    }));
                    continue;
                }

                List<CustomerResult>? response = await _sDataClientFactory.CreateSDataClient(groupedCustomerRequest.Key)
                    .ExecuteMethodAsync<List<CustomerResult>>(request);

                // Only a null response is replaced; any list the remote side returns, even a
                // shorter one, is passed through.
                res.AddRange(response ?? groupedCustomerRequest.Select(customerRequest => new CustomerResult()
                {
                    CustomerId = customerRequest.CustomerId,
                    Success = false,
                    Message = "In [OrderServiceClient.CreateCustomersAsync]: The Sage AppServer returned no result for the customer creation."
                }).ToList());
            }
            return res;
        }

        /// <summary>
        /// Returns the remote result, or a default CustomerResult when preparation fails or the
        /// response is null.
        /// </summary>
        public async Task<CustomerResult> CreateCustomerAsync(CustomerRequest customerRequest)
        {
            CustomerResult res = new CustomerResult();
            ExecuteMethodRequest? request = await _sDataClientFactory.CreateSDataClient(customerRequest.ShopId)
                .CreateExecuteMethodRequestAsync<CustomerRequest>(OrderService, OrderServiceExtensionFolder, _uniqueIdentifier, customerRequest.ShopId, OrderServiceClassName, nameof(OrderServiceExecuteableMethods.CreateCustomer), customerRequest);

            if (request == null)
            {
                VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging.Logger.Error("OrderServiceClient", "CreateOrderAsync", "Could not create ExecuteMethodRequest.", null);
                return res;
            }
            return await _sDataClientFactory.CreateSDataClient(customerRequest.ShopId)
                .ExecuteMethodAsync<CustomerResult>(request) ?? res;
        }

        public async Task<CustomerResult> UpdateCustomerAsync(CustomerRequest customerRequest)
        {
            CustomerResult res = new CustomerResult();
            // One client serves both preparing and executing the call.
            var client = _sDataClientFactory.CreateSDataClient(customerRequest.ShopId);
            ExecuteMethodRequest? request = await client
                .CreateExecuteMethodRequestAsync<CustomerRequest>(OrderService, OrderServiceExtensionFolder, _uniqueIdentifier, customerRequest.ShopId, OrderServiceClassName, nameof(OrderServiceExecuteableMethods.UpdateCustomer), customerRequest);

            if (request == null)
            {
                VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging.Logger.Error("OrderServiceClient", "CreateOrderAsync", "Could not create ExecuteMethodRequest.", null);
                return res;
            }
            return await client.ExecuteMethodAsync<CustomerResult>(request) ?? res;
        }

        /// <summary>
        /// Same two-step pattern as the other single-customer methods, calling the remote
        /// DeleteCustomer method.
        /// </summary>
        public async Task<CustomerResult> DeleteCustomerAsync(CustomerRequest customerRequest)
        {
            CustomerResult res = new CustomerResult();
            ExecuteMethodRequest? request = await _sDataClientFactory.CreateSDataClient(customerRequest.ShopId)
                .CreateExecuteMethodRequestAsync<CustomerRequest>(OrderService, OrderServiceExtensionFolder, _uniqueIdentifier, customerRequest.ShopId, OrderServiceClassName, nameof(OrderServiceExecuteableMethods.DeleteCustomer), customerRequest);

            if (request == null)
            {
                VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging.Logger.Error("OrderServiceClient", "CreateOrderAsync", "Could not create ExecuteMethodRequest.", null);
                return res;
            }
            return await _sDataClientFactory.CreateSDataClient(customerRequest.ShopId)
                .ExecuteMethodAsync<CustomerResult>(request) ?? res;
        }
    }

}
