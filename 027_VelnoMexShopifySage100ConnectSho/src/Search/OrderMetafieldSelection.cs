/*
 * The metafield keys ("namespace.key") the order import reads per order and per customer; an empty
 * list leaves that block out of the query.
 */
namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Search
{
    public sealed class OrderMetafieldSelection(IReadOnlyList<string> orderKeys, IReadOnlyList<string> customerKeys)
    {
        public static OrderMetafieldSelection None { get; } = new([], []);

        public IReadOnlyList<string> OrderKeys { get; } = orderKeys ?? [];
        public IReadOnlyList<string> CustomerKeys { get; } = customerKeys ?? [];

        public bool IncludesOrderMetafields => OrderKeys.Count > 0;
        public bool IncludesCustomerMetafields => CustomerKeys.Count > 0;
        public bool IsEmpty => !IncludesOrderMetafields && !IncludesCustomerMetafields;
    }
}
