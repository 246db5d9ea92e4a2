/*
 * Variant inventory values, where Cost is nullable decimal and Sku required.
 */
namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer.Models;

public class ProductVariantInventory
{
    public decimal? Cost { get; set; }
    public bool RequiresShipping { get; set; }
    public required string Sku { get; set; }
    public bool Tracked { get; set; }
}
