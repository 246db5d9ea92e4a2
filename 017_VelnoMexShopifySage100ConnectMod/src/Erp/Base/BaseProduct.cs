using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer.Models;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Base;

public abstract class BaseProduct : ShopifyBaseModel
{
    // product name
    public required string Title { get; set; }

    // the HTML content
    public required string DescriptionHtml { get; set; }

    public string[] Tags { get; set; } = [];

    // "ACTIVE" | "DRAFT" | "ARCHIVED" --> Shopify interprets this
    public required string Status { get; set; }

    // Hersteller
    public required string Vendor { get; set; }

    // saving bandwith - it is required in both sources (container and base search result)
    public ProductSeo? ProductSeo { get; set; }

}
