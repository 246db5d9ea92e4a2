/*
 * Serialisable form of a log entry: [JsonProperty] makes Newtonsoft.Json write these internal
 * properties, which it would otherwise skip, with Severity carried as text.
 */
using Newtonsoft.Json;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging.Model
{
    internal class LoggingFormModel
    {
        [JsonProperty]
        internal string Source { get; set; }
    
        [JsonProperty]
        internal string Message { get; set; }
        [JsonProperty]
        internal string Severity { get; set; }
      
        [JsonProperty]
        internal short? ShopId { get; set; }
      
        [JsonProperty]
        internal Metadata.MetadataValuesModel Metadata { get; set; }
    }
}
