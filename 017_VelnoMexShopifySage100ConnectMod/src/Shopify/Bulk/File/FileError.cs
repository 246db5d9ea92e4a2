/*
 * Error entry for a file, read from the code, details and message fields.
 */
using System.Text.Json.Serialization;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.File;

public class FileError
{
    [JsonPropertyName("code")]
    public string Code { get; set; }
    
    [JsonPropertyName("details")]
    public String Details { get; set; }
    
    [JsonPropertyName("message")]
    public String Message { get; set; }
}
