/*
 * Base for ERP rows: Id maps to column Id and JSON "id"; ShopId is read but left out of
 * System.Text.Json output.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp;

public abstract class ShopifyBaseModel
{
    [Column("Id")]
    [JsonPropertyName("id")]
    public string Id { get; init; }
    
    [JsonIgnore]
    [Column("ShopId")]
    public short ShopId { get; init; }
}
