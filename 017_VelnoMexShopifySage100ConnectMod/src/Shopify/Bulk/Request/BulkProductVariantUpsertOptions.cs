using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.ProductVariations;

using Newtonsoft.Json;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.Request;

/// <summary>
/// Represents the parameters for one product variant step of a bulk
/// pricing operation.
/// </summary>
/// <param name="ProductId">
/// The globally unique identifier of the product that owns the variant,
/// e.g. <c>gid://shopify/Product/123456789</c>.
/// </param>
/// <param name="VariantId">
/// The globally unique identifier of the variant to update,
/// e.g. <c>gid://shopify/ProductVariant/987654321</c>.
/// </param>
/// <param name="Price">
/// The variant selling price.
/// </param>
/// <param name="CompareAtPrice">
/// The crossed-out compare-at price shown to buyers, used for sales.
/// </param>
/// <param name="Taxable">
/// Indicates whether this is a taxable or non-taxable variant.
/// </param>
/// <param name="InventoryItem">
/// Inventory item attributes applied alongside the price.
/// </param>
public record BulkProductVariantUpsertOptions(
    string ProductId,
    string VariantId,
    decimal Price,
    decimal? CompareAtPrice,
    bool Taxable,
    BulkVariantInventoryItemInput InventoryItem)
{
    /// <summary>
    /// The GTIN-8, GTIN-12, GTIN-13, or GTIN-14 barcode assigned to the variant.
    /// </summary>
    public string? Barcode { get; init; }

    /// <summary>
    /// Units of measurement for the product item being sold, used to calculate
    /// unit prices (e.g. <c>per oz</c>). Omitted from the serialized payload
    /// when null.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public UnitPriceMeasurementInput? UnitPriceMeasurement { get; init; }

    /// <summary>
    /// Whether to show the unit price on the product page and in checkout.
    /// </summary>
    public bool ShowUnitPrice { get; init; }

    /// <summary>
    /// Whether customers are allowed to place an order for the product variant
    /// when it's out of stock. Omitted from the serialized payload when null.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string? InventoryPolicy { get; init; }
}
