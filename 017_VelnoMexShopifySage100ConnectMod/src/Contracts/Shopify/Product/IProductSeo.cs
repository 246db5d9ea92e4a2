/*
 * Product SEO pair where both title and description may be null.
 */
namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Shopify.Product;

public interface IProductSeo
{
    string? Title { get; }
    string? Description { get; }
}
