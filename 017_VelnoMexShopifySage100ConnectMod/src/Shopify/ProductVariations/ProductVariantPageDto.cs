/*
 * Models one page of a product's variants from a query response, nested as product, then variants
 * connection. The connection's nodes give each variant's id, SKU and inventory item id, and its
 * page info lets a caller ask for further pages.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.General;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.ProductVariations;

public class ProductVariantPageDto
{
    [JsonPropertyName("product")]
    public ProductVariantPageProduct? Product { get; set; }
}

public class ProductVariantPageProduct
{
    [JsonPropertyName("variants")]
    public ProductVariantPageConnection? Variants { get; set; }
}

public class ProductVariantPageConnection
{
    /// <summary>
    /// Every level is nullable, so a missing product, connection or node list deserializes to null
    /// instead of failing.
    /// </summary>
    [JsonPropertyName("nodes")]
    public List<ProductVariantPageNode>? Nodes { get; set; }
    
    [JsonPropertyName("pageInfo")]
    public PageInfo? PageInfo { get; set; }
}

public class ProductVariantPageNode
{
    [JsonPropertyName("id")]
    public string? Id { get; set; }
    
    [JsonPropertyName("sku")]
    public string? Sku { get; set; }
    
    [JsonPropertyName("inventoryItem")]
    public ProductVariantPageInventoryItem? InventoryItem { get; set; }
}

public class ProductVariantPageInventoryItem
{
    [JsonPropertyName("id")]
    public string? Id { get; set; }
}
