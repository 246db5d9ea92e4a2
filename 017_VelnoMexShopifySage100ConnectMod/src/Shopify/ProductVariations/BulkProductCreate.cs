using Newtonsoft.Json;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Attributes;
using Newtonsoft.Json.Linq;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Base;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.ProductVariations;

public class BulkProductOptionInput : BaseInput
{
    public required string Name { get; init; }
    
    [JsonProperty(NullValueHandling  = NullValueHandling.Ignore)]
    public int? Position { get; init; }
    
    public required BulkProductVariantOptionValueInput[] Values { get; init; }
}

public class BulkProductVariant
{
    public BulkProductVariationInput Input { get; init; } 
}

[SyncModel("ProductVariant")]
public class BulkProductVariantInput : BaseInput
{
    /// <summary>
    /// An identifier for the product variant in the shape of `gid://shopify/ProductVariant/{product_variant_id}`.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string? Id { get; init; }
    
    /// <summary>
    /// Whether customers are allowed to place an order for the product variant when it's out of stock.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string? InventoryPolicy { get; init; }
    
    /// <summary>
    /// The order of the product variant in the list of product variants. The first position in the list is 1.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public int? Position { get; init; }
    
    /// <summary>
    /// The price of the product variant.
    /// </summary>
    public required decimal Price { get; init; }
    
    /// <summary>
    /// The original price of the item before an adjustment or a sale.
    /// </summary>
    public required decimal? CompareAtPrice { get; init; }
    
    /// <summary>
    /// The value of the barcode associated with the product.
    /// </summary>
    public required string Barcode { get; init; }
    
    /// <summary>
    /// Add a related show unit price measurement. The Price per unit for a product (such as price per kg).
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public UnitPriceMeasurementInput? UnitPriceMeasurement { get; init; }
    
    /// <summary>
    /// Whether to show the unit price for this product variant.
    /// </summary>
    public required bool ShowUnitPrice { get; init; }
    
    /// <summary>
    /// The SKU for the variant. SKU is a merchant-defined field that is used with inventory tracking.
    /// </summary>
    public required string Sku { get; init; }
    
    /// <summary>
    /// Whether a tax is charged when the product variant is sold.
    /// </summary>
    public required bool Taxable { get; init; }
    
    public required BulkProductVariantOptionsInput[] OptionValues { get; init; }
    
    public required ProductVariantInventoryItem InventoryItem { get; init; }
    
    public required ProductVariantInventoryInput InventoryQuantities { get; init; }
}

public class BulkProductVariantOptionsInput : BaseInput
{
    public required string Name { get; init; }
    
    public required string OptionName { get; init; }
}

public class BulkProductVariantOptionValueInput
{
    public required string Name { get; init; }
}

[SyncModel("Product")]
public class BulkProductVariationInput : Bulk.Base.BaseProductInput
{
    /// <summary>
    /// A list of custom product options.
    /// </summary>
    public required BulkProductOptionInput[] ProductOptions { get; init; }
    
    public required BulkProductVariantInput[] Variants { get; init; }
}

[SyncModel("InventoryItem")]
public class ProductVariantInventoryItem
{
    /// <summary>
    /// The SKU for the variant. SKU is a merchant-defined field that is used with inventory tracking.
    /// </summary>
    public required string Sku { get; init; }
    
    /// <summary>
    /// 	Whether inventory levels are tracked for the variant.
    /// </summary>
    public required bool Tracked { get; init; }
    
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string? CountryCodeOfOrigin { get; init; }
}
