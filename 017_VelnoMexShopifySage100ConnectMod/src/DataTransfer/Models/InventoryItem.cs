/*
 * Inventory data for one SKU at one location. Sku and LocationId are required, Quantity is fixed
 * at creation, and the shipping and tracking flags stay settable.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Erp;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp;
using Newtonsoft.Json;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer.Models;

public class InventoryItem : ShopifyBaseModel
{
    /// <summary>
    /// Newtonsoft.Json leaves CountryOfOrigin out of its output when it is null, instead of writing
    /// null.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string? CountryOfOrigin { get; init; }
    public bool RequiresShipping { get; set; }
    public required string Sku { get; set; }
    public bool Tracked { get; set; }
    public int Quantity { get; init; }
    public required string LocationId { get; init; }
    /// <summary>
    /// Fixed at creation; it defaults to false when not set.
    /// </summary>
    public bool IsVariantBaseRow { get; init; }  
}
