/*
 * Media entry for a product. ProductId, AltText, OriginalSource and the content type are required,
 * and the date and media ID fields stay null until assigned.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Erp;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp;


namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer.Models;

public class ProductMedia : ShopifyBaseModel
{
    public required string ProductId { get; set; }
    public required string AltText { get; set; }
    public required string OriginalSource { get; set; }
    public DateTime? UnassignedAt { get; set; }
    public DateTime? FileLastWriteAt { get; set; }
    public string? MediaId { get; set; }
    public DateTime? MediaCreatedAt { get; set; }
    /// <summary>
    /// Starts as IMAGE, but being required it must still be given in every object initializer.
    /// </summary>
    public required string MediaContentType { get; set; } = "IMAGE";
}
