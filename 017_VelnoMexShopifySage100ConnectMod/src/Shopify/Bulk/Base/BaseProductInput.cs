using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Attributes;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Base;
using Newtonsoft.Json;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.Base;

public abstract class BaseProductInput : BaseInput
{
    // the title for the product 
    public required string Title { get; set; } 
    // the description for the product 
    public required string DescriptionHtml { get; set; } 
    // the status of the product 
    public required string Status { get; set; } 
    // the vendor of the product 
    public required string Vendor { get; set; }
   
    // the seo of the product
    [SyncField("ProductSeo")]
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public SeoInput Seo { get; set; }
}
