/*
 * Merges two sequences of order hooks. Every hook from source is kept as it is, and each element
 * of target is cast to IOrderHooks and appended only if the combined list has no hook of the same
 * type name and namespace. Two instances of one hook class therefore count as duplicates.
 */
using System.Collections.Generic;
using System.Linq;
using VelnoMex.Shopify.Sage100Connect.OrderService.OfficeLine.Contract;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.OfficeLine.Helper
{
    public static class OrderHooksHelper
    {
        /// <summary>
        /// Combines two <see cref="IOrderHooks"/> <see cref="IEnumerable{T}"/>;
        /// </summary>
        internal static IEnumerable<IOrderHooks> CombineOrderHooks<T>(this IEnumerable<IOrderHooks> source, IEnumerable<T> target)
        {
            var combined = source.ToList();
            // Cast throws an InvalidCastException for any target element that does not implement
            // IOrderHooks. Because combined grows inside the loop, duplicates within target are
            // also dropped.
            foreach(var castedOrderHooks in target.ToList().Cast<IOrderHooks>())
            {
                if(!combined.Any(x => x.OrderHooksEquals(castedOrderHooks)))
                {
                    combined.Add(castedOrderHooks);
                }
            }

            return combined;
        }

        private static bool OrderHooksEquals(this IOrderHooks orderHooks, IOrderHooks compared)
        {
            // Types are compared by name and namespace rather than by Type identity, so same-named
            // classes from different assemblies count as equal.
            return orderHooks.GetType().Name == compared.GetType().Name && orderHooks.GetType().Namespace == compared.GetType().Namespace;
        }
    }
}
