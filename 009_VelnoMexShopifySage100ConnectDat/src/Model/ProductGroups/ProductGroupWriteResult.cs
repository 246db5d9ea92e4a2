namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.ProductGroups;

/// <summary>
/// Ergebnis eines Produktgruppen-Schreibvorgangs (Anlage / Aktualisierung).
/// </summary>
/// <param name="Affected">Anzahl geschriebener Zeilen.</param>
/// <param name="Error">Befundtext bei Fehlschlag; <c>null</c> bei Erfolg.</param>
public sealed record ProductGroupWriteResult(
    int Affected,
    string? Error = null)
{
    /// <summary>Erfolg, falls kein Fehler vorliegt.</summary>
    public bool IsSuccess =>
        string.IsNullOrWhiteSpace(Error);

    /// <summary>Erfolgsergebnis mit geschriebenen Zeilen.</summary>
    public static ProductGroupWriteResult Success(int affected) =>
        new(affected);

    /// <summary>Abgelehntes Ergebnis mit Befundtext.</summary>
    public static ProductGroupWriteResult Rejected(string message) =>
        new(0, message);
}
