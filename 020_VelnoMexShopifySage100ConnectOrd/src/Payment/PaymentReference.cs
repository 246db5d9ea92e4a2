namespace VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Payment;

/// <summary>
/// Reference to a Shopify payment transaction, used when creating
/// order receipts during fulfillment.
/// </summary>
/// <remarks>
/// 
/// <para>
/// Security: The <see cref="TransactionId"/> identifies a Shopify payment transaction.
/// While not a secret itself, it can be used to look up payment details in the Shopify
/// admin API, so it should not be logged at high verbosity or exposed to untrusted parties.
/// </para>
/// 
/// </remarks>
/// <param name="TransactionId">Shopify payment transaction identifier.</param>
internal sealed record PaymentReference(
    string TransactionId
);
