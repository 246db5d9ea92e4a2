namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.Base;

public sealed class SeoInput
{
    // the title for the product 
    public string Title { get; set; } 
    // the description for the product 
    public string Description { get; set; } 
}
