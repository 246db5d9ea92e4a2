/*
 * Describes one file to create, and System.Text.Json writes its properties under the keys
 * filename, originalSource, alt and contentType instead of their C# names.
 */
using System.Text.Json.Serialization;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.File;

public record CreateFileInfo
{
    /// <summary>
    /// Callers that omit contentType get "IMAGE", and all four arguments are stored unchanged.
    /// </summary>
    public CreateFileInfo(string fileName, string resourceUrl, string title, string contentType = "IMAGE")
    {
        ContentType = contentType;
        ResourceUrl = resourceUrl;
        FileName = fileName;
        Title = title;
    }

    [JsonPropertyName("filename")]
    public string FileName { get; init; }

    [JsonPropertyName("originalSource")]
    public string ResourceUrl { get; init; }

    [JsonPropertyName("alt")]
    public string Title { get; init; }

    [JsonPropertyName("contentType")]
    public string ContentType { get; init; }
}
