namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.ManualSync;
/// <summary>
/// One primary-key write: which Shopify model it feeds and its key column/value pairs.</summary>
/// <remarks>
/// Immutable. The key dictionary is case-insensitive over its column names (eg `Order_No`), but the
/// values are kept exactly as supplied.
/// </remarks>
public sealed class ManualRecordRequest
{
    public string ModelName { get; init; } = string.Empty;
    public short ShopId { get; init; }
    public IReadOnlyDictionary<string, string> KeyValues { get; init; } =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
}
