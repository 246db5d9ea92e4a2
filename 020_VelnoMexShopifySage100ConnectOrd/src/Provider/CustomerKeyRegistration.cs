using VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Order;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Provider;

/// <summary>
/// Remembers, once an order document exists in the ERP, which ERP account belongs to the
/// Shopify customer of that order.
///
/// With the customer already bound, the next order of that customer does not need to
/// search the accounts for a matching e-mail address.
///
/// Registering is deliberately done after the document has been written and never raises: an
/// order that was written to the ERP must not flip to an error state just because its customer
/// could not be remembered.
/// </summary>
internal sealed class CustomerKeyRegistration
{
    private readonly Lazy<ICustomerKeyContext> _customerKeyContext;
    private readonly ILogger<CustomerKeyRegistration> _logger;

    public CustomerKeyRegistration(
        Lazy<ICustomerKeyContext> customerKeyContext,
        ILogger<CustomerKeyRegistration> logger)
    {
        _customerKeyContext = customerKeyContext;
        _logger = logger;
    }

    public async Task RegisterAsync(
        short shopId,
        CustomerRequest? customer,
        OrderResult? orderResult,
        CancellationToken cancellationToken)
    {
        if (orderResult is null || !orderResult.Success || customer is null)
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(customer.CustomerId) || string.IsNullOrWhiteSpace(orderResult.ErpAccountNumber))
        {
            // A guest checkout has no customer id and always falls back to address resolution.
            return;
        }

        try
        {
            var registered = await _customerKeyContext.Value.TryRegisterAsync(
                shopId,
                customer.CustomerId,
                orderResult.ErpAccountNumber,
                cancellationToken);

            if (registered)
            {
                _logger.LogInformation(
                    "Customer {CustomerId} of shop {ShopId} is now mapped to ERP account {Account}.",
                    customer.CustomerId,
                    shopId,
                    orderResult.ErpAccountNumber);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "Unable to map customer {CustomerId} of shop {ShopId} to ERP account {Account}. " +
                "The document exists and the order is still marked as imported; only the mapping is missing, " +
                "so the next order of this customer falls back to the e-mail search.",
                customer.CustomerId,
                shopId,
                orderResult.ErpAccountNumber);
        }
    }
}
