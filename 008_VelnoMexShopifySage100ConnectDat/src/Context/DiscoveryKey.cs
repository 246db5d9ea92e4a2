/*
 * Builds a shop-scoped key from a GID's last path segment.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context;

/// <summary>
/// Derives a shop-scoped correlation key: s{ShopId}-{prefix}-{last GID segment}
/// (e.g. s1-RMA-123456).
/// </summary>
internal static class DiscoveryKey
{
    public static string Derive(short shopId, string gid, string prefix)
    {
        var slash = gid.LastIndexOf('/');
        var segment = slash >= 0 && slash < gid.Length - 1 ? gid[(slash + 1)..] : gid;
        return $"s{shopId}-{prefix}-{segment}";
    }
}
