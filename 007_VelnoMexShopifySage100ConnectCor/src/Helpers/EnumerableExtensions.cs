/*
 * LINQ-style helpers used across the SDK: tree walks (Traverse, Flatten), membership tests, a
 * null-skipping ForEach, and batching. Traverse, Batch and Flatten use yield, so nothing runs
 * until the result is enumerated.
 */
using System.Collections;

using System.Diagnostics.CodeAnalysis;

namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Traverses the nodes and leafs of a tree depth-first.
        /// Examples:
        /// https://stackoverflow.com/a/62454363
        /// https://stackoverflow.com/a/3641786
        /// </summary>
        /// <typeparam name="T">The tree node's type.</typeparam>
        /// <param name="items">The initial set of tree nodes to start the traversal with.</param>
        /// <param name="childSelector">A function selecting tree nodes' children.</param>
        public static IEnumerable<T> Traverse<T>(this IEnumerable<T> items, Func<T, IEnumerable<T>> childSelector)
        {
            // Stack order sets the visiting order. For roots [A, B] where A has children [A1, A2],
            // the walk yields B, A, A2, A1, so the last sibling comes first and each node comes
            // before its children.
            var stack = new Stack<T>(items);

            while (stack.Any())
            {
                var next = stack.Pop();

                yield return next;

                foreach (var child in childSelector(next))
                {
                    stack.Push(child);
                }
            }
        }

        /// <summary>
        /// default! passes a null comparer, and Enumerable.Contains then uses the type's default
        /// equality.
        /// </summary>
        public static bool ContainsAny<T>(this IEnumerable<T> enumerable, params T[] elements)
            => ContainsAny(enumerable, elements, default!);

        public static bool ContainsAny<T>(this IEnumerable<T> enumerable, IEqualityComparer<T> equalityComparer, params T[] elements)
            => ContainsAny(enumerable, elements, equalityComparer);

        public static bool ContainsAny<T>(
            this IEnumerable<T> enumerable,
            IEnumerable<T> elements,
            IEqualityComparer<T>? equalityComparer = null
        )
        {
            return enumerable.Any(y => elements.Contains(y, equalityComparer!));
        }

        /// <summary>
        /// NotNullWhen(false) lets the compiler treat the argument as non-null after a false
        /// result.
        /// </summary>
        public static bool IsNullOrEmpty<T>([NotNullWhen(false)] this IEnumerable<T>? enumerable)
            => enumerable is null || !enumerable.Any();

        /// <summary>
        /// Calls the given action for all objects in the collection which are not null
        /// </summary>
        public static void ForEach<TObject>(this IEnumerable<TObject> collection, Action<TObject> action)
        {
            ArgumentNullException.ThrowIfNull(action);

            if (collection == null)
            {
                return;
            }

            foreach (var item in collection)
            {
                // Null items are skipped, so the action never receives null.
                if (item is not null)
                {
                    action(item);
                }
            }
        }

        public static IEnumerable<IEnumerable<T>> Batch<T>(this IEnumerable<T> source, int batchSize)
        {
            // An array is reused as it is; any other source is copied once, so the batches do not
            // enumerate the source again.
            var items = source as T[] ?? source.ToArray();
            var length = items.Count();

            for (var i = 0; i < length; i += batchSize)
            {
                // Each batch is a lazy Skip/Take over the array. For 7 items with batchSize 3, the
                // batches are [0..2], [3..5] and [6].
                yield return items.Skip(i).Take(batchSize);
            }
        }

        /// <summary>
        /// Yields each element first and then its descendants, recursing through f. Unlike
        /// Traverse, siblings keep their original order.
        /// </summary>
        public static IEnumerable<T> Flatten<T>(this IEnumerable<T> l, Func<T, IEnumerable<T>> f)
        {
            foreach (var el in l)
            {
                yield return el;

                var children = f(el);

                foreach (var sub in children.Flatten(f))
                {
                    yield return sub;
                }
            }
        }
    }

}
