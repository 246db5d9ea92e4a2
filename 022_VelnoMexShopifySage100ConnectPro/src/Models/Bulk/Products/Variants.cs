/*
 * One page of a product's variants: the node list, which may be null, and the page info. The
 * constructor takes a List but exposes it only as IReadOnlyList.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Models.Bulk.Products
{
    public class Variants
    {
        [JsonConstructor]
        public Variants(
            [JsonProperty("nodes")]
            List<ProductDefaultVariant>? nodes,
            [JsonProperty("pageInfo")]
            VariantPageInfo pageInfo)
        {
            Nodes = nodes;
            PageInfo = pageInfo;
        }

        [JsonProperty("nodes")]
        public IReadOnlyList<ProductDefaultVariant>? Nodes { get; }

        [JsonProperty("pageInfo")]
        public VariantPageInfo PageInfo { get; }
    }
}
