/*
 * One line of the metafieldsSet bulk file: a single field, or all fields of one owner under the
 * "metafields" variable.
 */
using Newtonsoft.Json;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.MetaFields;

public class MetaFieldsSetOptions
{
    public string? OwnerId { get; set; }
    public string? Namespace { get; set; }
    public string? Key { get; set; }
    public string? Type { get; set; }
    public string? Value { get; set; }
}

public class MetaFieldsSetBatchOptions
{
    [JsonProperty("metafields")]
    public MetaFieldsSetOptions[] MetaFields { get; set; } = [];
}
