/*
 * Holds one variant from the bulk update reply, its id and inventory item, set through the JSON
 * constructor and read-only after deserialization.
 */
using Newtonsoft.Json;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Models.Bulk.Products
{
    public class ProductVariant
    {
        [JsonConstructor]
        public ProductVariant(
            [JsonProperty("id")]
            string id,
            [JsonProperty("inventoryItem")]
            InventoryItem inventoryItem)
        {
            Id = id;
            InventoryItem = inventoryItem;
        }

        [JsonProperty("id")]
        public string Id { get; }

        [JsonProperty("inventoryItem")]
        public InventoryItem InventoryItem { get; }
    }
}
