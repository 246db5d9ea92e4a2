/*
 * Holds the status entries returned under the "nodes" key.
 */
using System.Text.Json.Serialization;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.File;

public class FileCreationStatuses
{
    [JsonPropertyName("nodes")]
    public List<FileCreationStatus> Nodes { get; set; }
}
