/*
 * Holds the id of a variant's inventory item, set once through the JSON constructor and read-only
 * afterwards.
 */
using Newtonsoft.Json;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Models.Bulk.Products
{
    public class InventoryItem
    {
        [JsonConstructor]
        public InventoryItem(
            [JsonProperty("id")]
            string id)
        {
            Id = id;
        }

        [JsonProperty("id")]
        public string Id { get; }
    }
}
