namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.ManualSync;
public sealed class ManualSyncShopRow
{
    public short ShopId { get; init; }
    public string ApiUrl { get; init; } = string.Empty;
    public int Mandant { get; init; }

    /// <summary>The admin-set label, or null when unlabelled.</summary>
    public string? Label { get; init; }
}
