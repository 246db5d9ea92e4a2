/*
 * Wraps the preview image read from the "image" key.
 */
using System.Text.Json.Serialization;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.File;

public class Preview
{
    [JsonPropertyName("image")]
    public PreviewImage Image { get; set; }
}
