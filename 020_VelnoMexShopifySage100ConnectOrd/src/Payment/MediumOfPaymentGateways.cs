namespace VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Payment;

/// <summary>
/// Shopify gateways that are no payment provider but a medium of payment: gift cards and store credit.
/// Both the documented ("store_credit") and observed ("store-credit") spellings are listed.
/// </summary>
internal static class MediumOfPaymentGateways
{
    internal static readonly IReadOnlyCollection<string> BuiltIn = new[]
    {
        "gift_card",
        "store_credit",
        "store-credit",
    };
}
