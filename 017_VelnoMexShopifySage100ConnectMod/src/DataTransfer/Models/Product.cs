/*
 * Product data on ShopifyBaseModel; its four required strings must be given in the object
 * initializer.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer.Models;

public class Product : ShopifyBaseModel
{

    public required string Title { get; set; }

    public required string DescriptionHtml { get; set; }

    /// <summary>
    /// Defaults to an empty array rather than null.
    /// </summary>
    public string[] Tags { get; set; } = [];

    public required string Status { get; set; }

    public required string Vendor { get; set; }

    public ProductSeo? ProductSeo { get; set; }

}
