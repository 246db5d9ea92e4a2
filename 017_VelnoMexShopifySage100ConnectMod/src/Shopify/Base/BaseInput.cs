/*
 * Base for Newtonsoft-serialized inputs; Id is omitted from JSON while null.
 */
using Newtonsoft.Json;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Base;

public abstract class BaseInput
{
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string Id { get; set; }
}
