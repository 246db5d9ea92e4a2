/*
 * One line of the metaobjectUpsert bulk file: the $handle and $metaobject variables.
 */
using Newtonsoft.Json;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.MetaObjects;

public class MetaObjectUpsertOptions
{
    /// <summary>
    /// The attribute names fix the keys handle and metaobject, matching the variables of the upsert
    /// line.
    /// </summary>
    [JsonProperty("handle")]
    public MetaObjectHandleInput? Handle { get; set; }

    [JsonProperty("metaobject")]
    public MetaObjectUpsertBody? MetaObject { get; set; }
}

public class MetaObjectHandleInput
{
    public string? Type { get; set; }
    public string? Handle { get; set; }
}

public class MetaObjectUpsertBody
{
    /// <summary>
    /// This starts as an empty array, so a body without fields serializes as [] rather than null.
    /// </summary>
    public MetaObjectFieldInput[] Fields { get; set; } = [];

    /// <summary>
    /// Null capabilities are left out of the line entirely instead of being sent as null.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public MetaObjectCapabilities? Capabilities { get; set; }
}

public class MetaObjectFieldInput
{
    public string? Key { get; set; }
    public string? Value { get; set; }
}

public class MetaObjectCapabilities
{
    public MetaObjectCapabilityStatus? Publishable { get; set; }
}

public class MetaObjectCapabilityStatus
{
    public string? Status { get; set; }
}
