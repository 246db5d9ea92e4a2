/*
 * Image file model whose System.Text.Json attributes set the output names alt and fileName and
 * hide OriginalSource.
 */
using System.Text.Json.Serialization;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Attributes;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer.Models;

public class ImageFile : ShopifyBaseModel
{
    [JsonPropertyName("alt")]
    public required string Alt { get; set; }
    [JsonPropertyName("fileName")]
    public required string FileName { get; set; }
    public required string MimeType { get; set; }
    /// <summary>
    /// System.Text.Json skips this property, but the code can still set and read it.
    /// </summary>
    [JsonIgnore]
    public string? OriginalSource { get; set; }
    /// <summary>
    /// No setter; it always returns IMAGE.
    /// </summary>
    public string ContentType => "IMAGE";
}
