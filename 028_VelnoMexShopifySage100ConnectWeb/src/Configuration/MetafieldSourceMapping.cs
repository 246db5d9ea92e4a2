namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration;

/// <summary>
/// The shared rule: given what a metafield definition named as its source,
/// which change-detection mapping does it imply?
/// </summary>
public static class MetafieldSourceMapping
{
    public static MappingResult Build(
        string ownerModel,
        string metafieldNamespace,
        string metafieldKey,
        string? sourceTable,
        string? sourceColumn)
    {
        string table = sourceTable?.Trim() ?? string.Empty;
        string column = sourceColumn?.Trim() ?? string.Empty;

        // Neither is set: a shop with change tracking on may simply not watch
        // this metafield yet. Nothing to derive, and not an error.
        if (table.Length == 0 && column.Length == 0)
            return new MappingResult(Row: null, Error: null);

        // One without the other: the mapping would watch a whole table without
        // knowing which change matters. That is a hard stop, not a guess.
        if (table.Length == 0 || column.Length == 0)
            return new MappingResult(Row: null,
                Error: "Quelltabelle und Quellspalte gehören zusammen. Eine Tabelle ohne Spalte "
                    + "lässt sich nicht auf Änderungen überwachen - bitte beides angeben oder "
                    + "beides leer lassen.");

        MappingIdentity identity = BuildIdentity(ownerModel, metafieldNamespace, metafieldKey);

        if (identity.ModelName is null)
            return new MappingResult(Row: null,
                Error: $"Für den Besitzer '{ownerModel}' gibt es kein Metafeld-Modell, zu dem "
                    + "eine Änderungserkennung gehören könnte.");

        if (identity.PropertyName is null)
            return new MappingResult(Row: null,
                Error: "Namespace und Schlüssel ergeben zusammen mehr als "
                    + $"{PropertyNameLimit} Zeichen und passen damit "
                    + "nicht in die Eigenschaft der Änderungserkennung. Die Zuordnung lässt sich "
                    + "unter \"Feldquellen\" von Hand anlegen, dort ist der Name frei wählbar.");

        Dictionary<string, object?> row = new(StringComparer.OrdinalIgnoreCase)
        {
            ["ModelName"]                    = identity.ModelName,
            ["PropertyName"]                 = identity.PropertyName,
            ["TableName"]                    = table,
            ["ColumnName"]                   = column,
            ["DefaultValue"]                 = null,
            ["AdditionalPrimaryKeyOfficeLine"] = null,
        };

        return new MappingResult(row, Error: null);
    }

    /// <summary>
    /// The mapping identity alone, with the source columns left out.
    /// Build uses it as well, so there is a single place that decides what a
    /// mapping's identity is.
    /// </summary>
    public static MappingIdentity BuildIdentity(
        string ownerModel,
        string metafieldNamespace,
        string metafieldKey)
    {
        if (ownerModel is null || !MetafieldModelsByOwner.TryGetValue(ownerModel.Trim(), out string model))
            return new MappingIdentity(ModelName: null, PropertyName: null);

        string name = $"{metafieldNamespace?.Trim()}{PropertyNameSeparator}{metafieldKey?.Trim()}";

        return new MappingIdentity(
            ModelName: model,
            PropertyName: name.Length > PropertyNameLimit ? null : name);
    }

    // The owners that have a metafield model a detection mapping can point at.
    private static readonly IReadOnlyDictionary<string, string> MetafieldModelsByOwner
        = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["Product"]        = "ProductMetafield",
            ["ProductVariant"] = "ProductVariantMetafield",
        };

    // The longest PropertyName the change detection can hold.
    private const int PropertyNameLimit = 50;

    private const char PropertyNameSeparator = '.';

    // The model and property a mapping would be stored under; either is null
    // when it cannot be derived.
    // Named fields rather than a tuple: the meaning travels with the name.
    public readonly record struct MappingIdentity(string? ModelName, string? PropertyName);

    // Either a row or an error; both are null when there is nothing to derive.
    // The fields keep their names rather than Item1/Item2: deconstruction at
    // the call site still works positionally, but the meaning travels with
    // the name.
    public readonly record struct MappingResult(
        IReadOnlyDictionary<string, object?>? Row,
        string? Error);
}
