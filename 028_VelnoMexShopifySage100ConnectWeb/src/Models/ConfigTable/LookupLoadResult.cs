/*
 * Carries loaded lookup items, or flags a failure with an empty list through one shared instance.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;

namespace VelnoMex.Shopify.Sage100Connect.Web.Models.ConfigTable;

public sealed record LookupLoadResult(IReadOnlyList<LookupItem> Items, bool HasFailed)
{
    /// <summary>
    /// Created once, so every failed load returns this same object.
    /// </summary>
    public static LookupLoadResult Failed { get; } = new([], true);
    public static LookupLoadResult Loaded(IReadOnlyList<LookupItem> items) => new(items, false);
}
