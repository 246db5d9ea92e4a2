/*
 * Abstract base whose derived responses supply a product container that Newtonsoft.Json neither
 * reads nor writes.
 */
using Newtonsoft.Json;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Models.Bulk.Products;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Models.Bulk;

public abstract class BaseProductResponse
{
    [JsonIgnore]
    public abstract ProductContainer? Product { get; }
}
