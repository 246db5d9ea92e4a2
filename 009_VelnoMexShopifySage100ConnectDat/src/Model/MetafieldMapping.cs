namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model
{
    /// <summary>
    /// Identifies a metafield by namespace and key, together with its value type.
    /// </summary>
    public sealed record MetafieldMapping(string Namespace, string MetafieldKey, string ValueType);
}
