/*
 * Describes the JSON shape of a media assignment result: the affected product plus the user errors
 * returned with it.
 */
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Models.Bulk.Products;
using Newtonsoft.Json;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Models.Bulk;

public class BulkMediaAssignmentContainer
{
    [JsonProperty("product")]
    public Product Product { get; set; }

    [JsonProperty("userErrors")]
    public List<UserError> UserErrors { get; set; }
}
