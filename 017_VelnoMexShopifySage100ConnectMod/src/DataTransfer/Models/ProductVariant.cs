/*
 * Variant data on ShopifyBaseModel, linked to its product by ProductId, which must be set at
 * creation and cannot change afterwards.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer.Models;

public class ProductVariant : ShopifyBaseModel
{
    public required string ProductId { get; init; }

    // Common
    public string? Barcode { get; set; }

    public string? Title { get; set; }

    public decimal? CompareAtPrice { get; set; }

    public string? MediaSrc { get; set; }

    /// <summary>
    /// Not nullable, so an unset price is zero rather than missing.
    /// </summary>
    public decimal Price { get; set; }

    public bool RequiresComponents { get; set; }
    
    public bool ShowUnitPrice { get; set; }

    public bool Taxable { get; set; }

    public string? TaxCode { get; set; }

    // InventoryItem
    public string? Sku { get; set; }
    
    public bool InventoryTracked { get; set; }
    
    public string? InventoryPolicy { get; set; }

}
