/*
 * Product and user errors of one productSet payload, as read by BulkProductResponse.
 */
namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Models.Bulk.Products
{
    public class ProductContainer
    {
        public Product? Product { get; init; }

        public UserError[]? UserErrors { get; init; }
    }
}
