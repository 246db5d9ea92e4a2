/*
 * Top-level response with the created files' status nodes under "data" and the response's
 * "extensions" block.
 */
using System.Text.Json.Serialization;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Base;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.General;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.File;

public class CreateMediaFilesResponse
{
    [JsonPropertyName("data")]
    public FileCreationStatuses Data { get; set; }
    [JsonPropertyName("extensions")]
    public Extensions Extensions { get; set; }
}
