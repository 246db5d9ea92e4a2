/*
 * Wraps the list of media nodes found under the JSON key "nodes".
 */
using Newtonsoft.Json;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Models.Bulk;

public class Media
{
    [JsonProperty("nodes")]
    public List<Node> Nodes { get; set; }
}
