/*
 * Reports no omittable fields for any model. Every lookup ignores the model name and returns the
 * same single shared empty set.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Configuration;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Configuration;

public sealed class EmptyNoUpdateFieldConfiguration : INoUpdateFieldConfiguration
{
    private static readonly IReadOnlySet<string> Empty = new HashSet<string>();
    public IReadOnlySet<string> GetOmittableFields(string modelName) => Empty;
}
