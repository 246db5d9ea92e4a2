using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Order;
using VelnoMex.Shopify.Sage100Connect.OrderService.Model.Sdk.Contracts;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Payment;

/// <summary>
/// Refines the payment method beyond the Shopify gateway (e.g. Shopify Payments funding type "alipay" instead of the
/// gateway "shopify_payments"). Wallet-based method details and the installed
/// <see cref="IPaymentMethodRefiner"/> implementations are inspected in that order.
/// </summary>
internal sealed class PaymentMethodResolver
{
    internal static readonly PaymentMethodResolver Default = new(null);

    private readonly IPaymentMethodRefiner[] _refiners;

    internal PaymentMethodResolver(IEnumerable<IPaymentMethodRefiner>? refiners)
    {
        // Defensive: a refiner without a gateway could never be matched anyway, and a null entry (possible through
        // a custom DI registration) would otherwise fail every lookup.
        _refiners = (refiners ?? Array.Empty<IPaymentMethodRefiner>())
            .Where(refiner => !string.IsNullOrWhiteSpace(refiner?.Gateway))
            .ToArray();
    }

    /// <summary>Returns the refined payment method or <c>null</c> when the gateway alone identifies it.</summary>
    internal string? Resolve(OrderTransaction transaction)
    {
        PaymentDetailsUnion? details = transaction?.PaymentDetails;
        if (details is null)
        {
            return null;
        }

        string? wallet = Normalize(details.Wallet);

        // The wallet takes precedence; the payment method name is the fallback.
        string? method = wallet ?? Normalize(details.PaymentMethodName);
        if (method is null || string.Equals(method, Normalize(transaction.Gateway), StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        // A wallet is a well-known method of its own, whereas the payment method name still goes through the
        // gateway-specific refiners to arrive at a recognizable method name.
        return wallet is not null ? method : Refine(transaction, method);
    }

    private string? Refine(OrderTransaction transaction, string method)
    {
        foreach (IPaymentMethodRefiner refiner in _refiners)
        {
            if (!string.Equals(refiner.Gateway, transaction.Gateway, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            string? refined = Normalize(refiner.Refine(transaction, method));
            if (refined is not null)
            {
                return refined;
            }
        }

        return method;
    }

    /// <summary>Turns Shopify's "legacy wallet" value ("apple pay", "paypal express", "Google_Pay") into the
    /// lowercase key form of the configured method names ("apple_pay").</summary>
    private static string? Normalize(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        return value.Trim().ToLowerInvariant().Replace('-', '_').Replace(' ', '_');
    }
}
