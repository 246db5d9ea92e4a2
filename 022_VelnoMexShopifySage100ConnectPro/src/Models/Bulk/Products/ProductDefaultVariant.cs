/*
 * Immutable variant as it appears in product and variant bulk results: its id, SKU and inventory
 * item. All three are filled through the JSON constructor, whose parameter attributes map the JSON
 * keys.
 */
using Newtonsoft.Json;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Models.Bulk.Products
{
    public class ProductDefaultVariant
    {
        [JsonConstructor]
        public ProductDefaultVariant(
            [JsonProperty("id")]
            string id,
            [JsonProperty("inventoryItem")]
            InventoryItem inventoryItem,
            [JsonProperty("sku")]
            string sku)
        {
            Id = id;
            InventoryItem = inventoryItem;
            Sku = sku;
        }

        [JsonProperty("id")]
        public string Id { get; }

        [JsonProperty("sku")]
        public string Sku { get; }

        [JsonProperty("inventoryItem")]
        public InventoryItem InventoryItem { get; }
    }
}
