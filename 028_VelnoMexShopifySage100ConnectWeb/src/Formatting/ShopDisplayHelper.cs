using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.ManualSync;

namespace VelnoMex.Shopify.Sage100Connect.Web.Formatting;

/// <summary>
/// The caption a shop is shown under: its label, else the host of its API address, with the
/// shop id and mandant beside it so two shops of the same name stay apart.
/// </summary>
public static class ShopDisplayHelper
{
    public static string Caption(short shopId, int mandant, string? apiUrl, string? label)
    {
        string name = !string.IsNullOrWhiteSpace(label)
            ? label.Trim()
            : Uri.TryCreate(apiUrl, UriKind.Absolute, out Uri? uri) ? uri.Host : $"Shop {shopId}";

        return $"{name} (Shop {shopId}, Mandant {mandant})";
    }

    public static string Caption(ManualSyncShopRow shop) => Caption(shop.ShopId, shop.Mandant, shop.ApiUrl, shop.Label);
}
