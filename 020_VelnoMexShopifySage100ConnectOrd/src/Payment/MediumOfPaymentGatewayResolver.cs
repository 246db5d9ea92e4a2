namespace VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Payment;

/// <summary>
/// Tells whether a gateway is a medium of payment: one of the <see cref="MediumOfPaymentGateways.BuiltIn"/> gateways
/// or one of the additionally configured ones. Matching is case-insensitive and ignores surrounding whitespace.
/// </summary>
public sealed class MediumOfPaymentGatewayResolver
{
    public static readonly MediumOfPaymentGatewayResolver Default = new(null);

    private readonly HashSet<string> _gateways;

    public MediumOfPaymentGatewayResolver(IEnumerable<string>? additionalGateways)
    {
        _gateways = new HashSet<string>(MediumOfPaymentGateways.BuiltIn, StringComparer.OrdinalIgnoreCase);
        foreach (string gateway in additionalGateways ?? Array.Empty<string>())
        {
            if (!string.IsNullOrWhiteSpace(gateway))
            {
                _gateways.Add(gateway.Trim());
            }
        }
    }

    public bool IsMediumOfPayment(string? gateway)
    {
        return !string.IsNullOrWhiteSpace(gateway) && _gateways.Contains(gateway.Trim());
    }
}
