using System.Text.Json.Serialization;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.File;

public class FileCreationStatus
{
    // status of the current file 
    [JsonPropertyName("fileStatus")]
    public string FileStatus { get; set; }
    // id of the original file created 
    [JsonPropertyName("id")]
    public string FileId { get; init; }
    // list of errors if any 
    [JsonPropertyName("fileErrors")]
    public List<FileError> FileErrors { get; set; }
    
    [JsonPropertyName("preview")]
    public Preview Preview { get; set; }
}
