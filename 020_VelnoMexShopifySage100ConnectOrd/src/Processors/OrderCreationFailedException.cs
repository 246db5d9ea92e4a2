namespace VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Processors;

/// <summary>
/// Wird geworfen, wenn eine Bestellung nicht angelegt werden konnte.
/// </summary>
internal sealed class OrderCreationFailedException : InvalidOperationException
{
    public OrderCreationFailedException(string message, string failedStep, string[] details) : base(message)
    {
        FailedStep = failedStep;
        Details = details ?? Array.Empty<string>();
    }

    /// <summary>
    /// Der Schritt, an dem die Anlage scheiterte.
    /// </summary>
    public string FailedStep { get; }

    /// <summary>
    /// Weitere Angaben zum Fehlschlag.
    /// </summary>
    public string[] Details { get; }
}
