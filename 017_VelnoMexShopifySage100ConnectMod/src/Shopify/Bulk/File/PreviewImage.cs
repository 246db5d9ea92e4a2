/*
 * Holds the preview image URL from the "url" key.
 */
using System.Text.Json.Serialization;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.File;

public class PreviewImage
{
    [JsonPropertyName("url")]
    public string Url { get; set; }
}
