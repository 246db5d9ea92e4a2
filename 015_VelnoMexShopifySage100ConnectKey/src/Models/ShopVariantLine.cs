using System.Text.Json.Serialization;

namespace VelnoMex.Shopify.Sage100Connect.KeyImport.Sdk.Models;

/// <summary>
/// One product variant of the shop, read again for the sake of its ERP keys.
/// </summary>
public class ShopVariantLine
{

    /// <summary>
    /// The variant.
    /// </summary>
    [JsonPropertyName("id")]
    public string? Id { get; init; }

    /// <summary>
    /// The ERP article number.
    /// </summary>
    [JsonPropertyName("sku")]
    public string? Sku { get; init; }

    /// <summary>
    /// The product.
    /// </summary>
    [JsonPropertyName("product")]
    public ShopGidReference? Product { get; init; }

    /// <summary>
    /// The inventory item.
    /// </summary>
    [JsonPropertyName("inventoryItem")]
    public ShopGidReference? InventoryItem { get; init; }

    /// <summary>
    /// The variant options that distinguish it from its siblings.
    /// </summary>
    [JsonPropertyName("selectedOptions")]
    public ShopSelectedOption[]? SelectedOptions { get; init; }
}
