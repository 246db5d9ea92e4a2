/*
 * Product creation input; title and HTML description are required, the rest optional.
 */
namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Shopify.Product;

public interface IProductCreateInput
{
    string Title { get; }
    string DescriptionHtml { get; }
    string? Status { get; }
    string? Vendor { get; }
    IProductSeo? Seo { get; }
}
