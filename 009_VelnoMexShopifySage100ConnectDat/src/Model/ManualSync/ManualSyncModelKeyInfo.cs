namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.ManualSync;
/// <summary>
/// The primary-key column set for a Shopify-fed model.</summary>
public sealed class ManualSyncModelKeyInfo
{
    public string ModelName { get; init; } = string.Empty;

    /// <summary>The key column(s), in order.</summary>
    public IReadOnlyList<string> KeyColumns { get; init; } = Array.Empty<string>();
}
