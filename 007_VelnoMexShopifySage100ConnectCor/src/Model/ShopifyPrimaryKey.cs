/*
 * A primary key holding a ShopifyId string and a ShopId number, plus optional extra entries; the
 * typed properties read and write those same dictionary entries.
 */
namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;

public class ShopifyPrimaryKey : PrimaryKey
{
    public ShopifyPrimaryKey(short shopId, string shopifyId)
    {
        Add("ShopifyId", shopifyId);
        Add("ShopId", shopId);
    }

    public ShopifyPrimaryKey(short shopId, string shopifyId, params KeyValuePair<string, object>[] additionalValues)
        : this(shopId, shopifyId)
    {
        // Extras are added after ShopifyId and ShopId, so an extra with either of those names
        // collides with an entry already present.
        foreach (var (key, value) in additionalValues)
            Add(key, value);
    }
    /// <summary>
    /// Reads null when the entry is absent and throws if it holds a non-string; assigning null
    /// stores an empty string.
    /// </summary>
    public string? ShopifyId { get => this.TryGetValue("ShopifyId", out var value) ? (string?)value : null; set { if (!ContainsKey("ShopifyId")) Add("ShopifyId", value ?? ""); else this["ShopifyId"] = value ?? ""; } }
    /// <summary>
    /// Reads 0 when the entry is missing or holds anything but a short, so a stored int 5 reads as
    /// 0.
    /// </summary>
    public short ShopId { get => this.TryGetValue("ShopId", out var value) && value is short id ? id : (short)0; set { if (!ContainsKey("ShopId")) Add("ShopId", value); else this["ShopId"] = value; } }
}
