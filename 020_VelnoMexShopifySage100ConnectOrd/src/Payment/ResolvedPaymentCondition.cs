namespace VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Payment;

/// <summary>
/// A resolved payment condition (tender type) from Sage 100.
/// </summary>
/// <remarks>
/// <para>
/// This is a local processing type that maps to the Sage SDK's
/// <c>TransactionInstructionsPaymentCondition</c> with matching
/// <c>Gateway</c> and <c>PaymentMethod</c> properties.
/// </para>
/// <para>
/// Only needed when a Shopify payment transaction ID (<see cref="PaymentReference"/>)
/// is available. When no transaction ID exists, the Sage web API auto-assigns the
/// tender type and we pass <see langword="null"/> for receipt creation.
/// </para>
/// </remarks>
/// <param name="Gateway">Payment gateway identifier from Sage (e.g., "Moneris", "None").</param>
/// <param name="PaymentMethod">Payment method identifier from Sage (e.g., "Visa", "Savings Account").</param>
internal sealed record ResolvedPaymentCondition(
    string Gateway,
    string PaymentMethod
);
