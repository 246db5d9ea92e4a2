/*
 * Carries one article's product metafield data for a client number, shop and product: values to
 * write, keys to remove and rejection reason texts. Every property is required and init-only, so
 * each object initializer must set all seven.
 */
namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Metafield;

public class ProductMetafieldContainer
{
    public required string ArticleNumber { get; init; }
    public required int Mandant { get; init; }
    public required short ShopId { get; init; }
    public required string ProductId { get; init; }
    public required IReadOnlyList<ProductMetafieldValue> Values { get; init; }
    public required IReadOnlyList<ProductMetafieldKey> RemovedKeys { get; init; }
    public required IReadOnlyList<string> RejectionReasons { get; init; }
}
