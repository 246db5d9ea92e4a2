/*
 * Groups a batch's orders, deferred count and metafield arrival records; each read of the
 * missing-keys property builds a new array, in arrival-list order, repeating any duplicate keys.
 */
using System.Collections.Generic;
using System.Linq;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Order;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Provider;

/// <summary>
/// Record equality compares Orders by array reference, not by its contents, so two batches holding
/// equal orders in separate arrays are unequal.
/// </summary>
internal sealed record OrderImportBatch(
    OrderNode[] Orders,
    int DeferredByGracePeriod,
    IReadOnlyList<MetafieldArrival> MetafieldArrivals)
{
    /// <summary>
    /// Gets the metafield keys that were expected but have never arrived.
    /// </summary>
    public IReadOnlyList<string> UnseenMetafieldKeys =>
        (from arrival in MetafieldArrivals
         where !arrival.Arrived
         select arrival.Key).ToArray();
}
