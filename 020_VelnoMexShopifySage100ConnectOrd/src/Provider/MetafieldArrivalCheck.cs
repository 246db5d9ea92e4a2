using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Order;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Search;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Provider;

/// <summary>
/// Answers, from a GraphQL response itself, whether every selected metafield key was
/// actually returned for at least one order.
///
/// Shopify does not reject a <c>fields</c> list containing a key that does not exist: the
/// alias simply comes back empty and no error is reported. A mistyped or unpublished key
/// would therefore just never be written to the ERP, with no trace. The check therefore
/// runs against the response instead of the configuration.
/// </summary>
internal static class MetafieldArrivalCheck
{
    /// <summary>
    /// The keys that were selected but absent from every returned order -- the ones that
    /// can never reach the ERP with the current configuration.
    /// </summary>
    public static IReadOnlyList<string> FindKeysThatNeverArrived(
        OrderMetafieldSelection selection,
        IReadOnlyCollection<OrderNode> orders)
    {
        return Evaluate(selection, orders)
            .Where(arrival => !arrival.Arrived)
            .Select(arrival => arrival.Key)
            .ToArray();
    }

    /// <summary>
    /// Every selected key on both resources with its arrival flag.
    /// </summary>
    public static IReadOnlyList<MetafieldArrival> Evaluate(
        OrderMetafieldSelection selection,
        IReadOnlyCollection<OrderNode> orders)
    {
        if (selection.IsEmpty || orders.Count == 0)
        {
            return Array.Empty<MetafieldArrival>();
        }

        var seenOnOrders = CollectKeys(orders.Select(order => order.Metafields));
        var seenOnCustomers = CollectKeys(orders.Select(order => order.Customer?.Metafields));

        return selection.OrderKeys.Select(key => new MetafieldArrival("OrderMetafield", key, seenOnOrders.Contains(key)))
            .Concat(selection.CustomerKeys.Select(key => new MetafieldArrival("CustomerMetafield", key, seenOnCustomers.Contains(key))))
            .ToArray();
    }

    private static HashSet<string> CollectKeys(IEnumerable<MetafieldConnectionDto?> connections)
    {
        var keys = new HashSet<string>(StringComparer.Ordinal);

        foreach (var connection in connections)
        {
            foreach (var node in connection?.Nodes ?? new List<MetafieldNodeDto>())
            {
                if (!string.IsNullOrWhiteSpace(node.Namespace) && !string.IsNullOrWhiteSpace(node.Key))
                {
                    keys.Add(node.QualifiedKey);
                }
            }
        }

        return keys;
    }
}
