/*
 * Cursor paging state of a product's variants connection. HasNextPage tells whether more variants
 * follow, and EndCursor, which may be null, marks where the returned page ends.
 */
namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Models.Bulk.Products
{
    public class VariantPageInfo
    {
        [Newtonsoft.Json.JsonConstructor]
        public VariantPageInfo(
            [Newtonsoft.Json.JsonProperty("hasNextPage")]
            bool hasNextPage,
            [Newtonsoft.Json.JsonProperty("endCursor")]
            string? endCursor)
        {
            HasNextPage = hasNextPage;
            EndCursor = endCursor;
        }

        [Newtonsoft.Json.JsonProperty("hasNextPage")]
        public bool HasNextPage { get; }

        [Newtonsoft.Json.JsonProperty("endCursor")]
        public string? EndCursor { get; }
    }
}
