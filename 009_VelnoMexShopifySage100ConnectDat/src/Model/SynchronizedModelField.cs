/*
 * Maps one model field to a column and path when read from or written to JSON with
 * Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model
{
    public class SynchronizedModelField
    {
        /// <summary>
        /// Required.Always makes deserialization throw when this property is missing or null;
        /// NoUpdate and ShopifyRequired become false when absent.
        /// </summary>
        [JsonProperty("ClassName", Required = Required.Always)]
        public string ClassName { get; set; } = "";
        [JsonProperty("ColumnName", Required = Required.Always)]
        public string ColumnName { get; set; } = "";
        [JsonProperty("Path", Required = Required.Always)]
        public string Path { get; set; } = "";
        [JsonProperty("NoUpdate")]
        public bool NoUpdate { get; set; }
        [JsonProperty("ShopifyRequired")]
        public bool ShopifyRequired { get; set; }
    }
}
