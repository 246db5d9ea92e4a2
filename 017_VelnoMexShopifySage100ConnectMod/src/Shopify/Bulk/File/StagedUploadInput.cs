/*
 * Request input for a staged upload: resource kind, file name and MIME type, plus an optional HTTP
 * method and file size that stay null when unset. FileSize is unsigned, so it cannot hold a
 * negative size.
 */
using System.Text.Json.Serialization;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Const;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.File;

public class StagedUploadInput
{
    [JsonPropertyName("resource")]
    public StagedUploadTargetGenerateUploadResource Resource { get; set; }
    
    [JsonPropertyName("filename")]
    public string FileName { get; set; }
    
    [JsonPropertyName("mimeType")]
    public string MimeType { get; set; }
    
    [JsonPropertyName("httpMethod")]
    public HttpMethods? HttpMethod { get; set; }
    
    [JsonPropertyName("fileSize")]
    public ulong? FileSize { get; set; }
}
