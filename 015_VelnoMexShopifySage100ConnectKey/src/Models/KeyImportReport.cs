using System.Text.Json.Serialization;

namespace VelnoMex.Shopify.Sage100Connect.KeyImport.Sdk.Models;

/// <summary>
/// What one import found and where it stopped.
/// </summary>
public class KeyImportReport
{

    /// <summary>
    /// Die Anzahl der gelesenen Varianten.
    /// </summary>
    public int StagedCount { get; init; }

    /// <summary>
    /// Die Anzahl der Produkte, deren ERP-Schlüssel übernommen werden konnte.
    /// </summary>
    public int ProductsMapped { get; init; }

    /// <summary>
    /// Die Anzahl der Stücklisten, deren ERP-Schlüssel übernommen werden konnte.
    /// </summary>
    public int BundlesMapped { get; init; }

    /// <summary>
    /// Die Anzahl der Varianten, deren ERP-Schlüssel übernommen werden konnte.
    /// </summary>
    public int VariantsMapped { get; init; }

    /// <summary>
    /// Die Anzahl der Bestandsobjekte, deren ERP-Schlüssel übernommen werden konnte.
    /// </summary>
    public int InventoryItemsMapped { get; init; }

    /// <summary>
    /// Wie viele Gruppen (mehrere Sage-Einzelartikel je Produkt) erfasst wurden.
    /// </summary>
    public int GroupsRecorded { get; init; }

    /// <summary>
    /// Wie viele davon in Sage geführt werden und deshalb unangetastet blieben.
    /// </summary>
    public int GroupsManaged { get; init; }

    /// <summary>
    /// Wie viele mehrfach belegte ERP-Schlüssel als nachweislich tot entfernt wurden.
    /// </summary>
    public int DuplicateKeysRemoved { get; init; }

    /// <summary>
    /// Wie viele mehrfach belegte ERP-Schlüssel weiterhin offen sind.
    /// </summary>
    public int DuplicateKeysUndecided { get; init; }

    /// <summary>
    /// The individual ambiguity kinds seen this cycle.
    /// </summary>
    public KeyImportConflictCount[] Conflicts { get; init; } = [];

    /// <summary>
    /// The total amount of keys restored.
    /// </summary>
    public int TotalMapped => ProductsMapped + BundlesMapped + VariantsMapped + InventoryItemsMapped;

    /// <summary>
    /// The difference summary.
    /// </summary>
    public string ConflictSummary => Conflicts.Length == 0
        ? "keine" : string.Join(", ", Conflicts.Select(conflict => $"{conflict.Reason}={conflict.Occurrences}"));
}

/// <summary>
/// How often one ambiguity kind occurred.
/// </summary>
public class KeyImportConflictCount
{

    /// <summary>
    /// The kind as the report quotes it.
    /// </summary>
    public string Reason { get; init; } = string.Empty;

    /// <summary>
    /// How often it was seen this cycle.
    /// </summary>
    public int Occurrences { get; init; }
}
