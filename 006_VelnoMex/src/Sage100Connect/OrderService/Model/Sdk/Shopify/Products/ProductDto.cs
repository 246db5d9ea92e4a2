/*
 * Product data extending BaseDto with a required title and a required string-to-string metafield
 * map.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.General;

namespace VelnoMex.Sage100Connect.OrderService.Model.Sdk.Shopify.Products;

public class ProductDto : BaseDto
{
    public required string Title { get; set; }
    public required Dictionary<string, string> MetaFields { get; set; }
}
