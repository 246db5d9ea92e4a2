/*
 * Immutable product returned in a bulk result. It holds its id and the variants connection, with
 * one page of variant nodes and paging info, both set through the JSON constructor.
 */
using Newtonsoft.Json;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Models.Bulk.Products
{
    public class Product
    {
        [JsonConstructor]
        public Product(
            [JsonProperty("id")]
            string id,
            [JsonProperty("variants")]
            Variants variants)
        {
            Id = id;
            Variants = variants;
        }

        [JsonProperty("id")]
        public string Id { get; }

        [JsonProperty("variants")]
        public Variants Variants { get; }
    }
}
