/*
 * Extension methods over IEnumerable for depth-first tree walking, membership tests,
 * de-duplication, min and max selection by a key, and splitting a sequence into fixed-size groups.
 * Traverse and DistinctBy are lazy iterators that run only as the result is enumerated, while
 * ContainsAny, MinBy, MaxBy and Chunk do their work at once. All ContainsAny overloads end in the
 * IEnumerable-based one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Tools
{
    public static class EnumerableExtensions
    {
        public static IEnumerable<T> Traverse<T>(this IEnumerable<T> items,
            Func<T, IEnumerable<T>> childSelector)
        {
            // The Stack constructor pushes items in order, so the last item is popped first. With
            // items [A, B], where A has children [A1, A2], the walk yields B, A, A2, A1.
            var stack = new Stack<T>(items);
            while (stack.Any())
            {
                var next = stack.Pop();
                yield return next;
                // Children are pushed only after the parent has been yielded, so childSelector
                // runs only when enumeration moves past that parent. It must return an empty
                // sequence rather than null for leaves, and data containing a cycle makes the walk
                // endless.
                foreach (var child in childSelector(next)) stack.Push(child);
            }
        }

        /// <summary>
        /// Determines whether any element of an enumerable is contained in a specified array.
        /// </summary>
        /// <typeparam name="T">Any type supported by both types of elements.</typeparam>
        /// <param name="enumerable">The IEnumerable collection whose elements should be searched against the specified array.</param>
        /// <param name="elements">The array to search for the specified elements.</param>
        /// <returns><c>true</c> if any element of the IEnumerable collection appears in the specified array; otherwise, <c>false</c>.</returns>
        public static bool ContainsAny<T>(this IEnumerable<T> enumerable, params T[] elements)
        {
            // The named argument binds elements, a T[], to the IEnumerable<T> overload. A null
            // comparer makes Contains use default equality.
            return enumerable.ContainsAny(elements, equalityComparer: null);
        }

        /// <summary>
        /// Determines whether any element of an enumerable is contained in a specified array.
        /// </summary>
        /// <typeparam name="T">Any type supported by both types of elements.</typeparam>
        /// <param name="enumerable">The IEnumerable collection whose elements should be searched against the specified array.</param>
        /// <param name="elements">The array to search for the specified elements.</param>
        /// <param name="equalityComparer">The IEqualityComparer<T> to use to compare values.</param>
        /// <returns><c>true</c> if any element of the IEnumerable collection appears in the specified array; otherwise, <c>false</c>.</returns>
        public static bool ContainsAny<T>(this IEnumerable<T> enumerable, IEqualityComparer<T> equalityComparer,
            params T[] elements)
        {
            return enumerable.ContainsAny(elements, equalityComparer);
        }

        /// <summary>
        /// Determines whether any element of an enumerable is contained in a specified list.
        /// </summary>
        /// <typeparam name="T">Any type supported by both types of elements.</typeparam>
        /// <param name="enumerable">The IEnumerable collection whose elements should be searched against the specified array.</param>
        /// <param name="elements">The array to search for the specified elements.</param>
        /// <param name="equalityComparer">The IEqualityComparer<T> to use to compare values.</param>
        /// <returns><c>true</c> if any element of the IEnumerable collection appears in the specified array; otherwise, <c>false</c>.</returns>
        public static bool ContainsAny<T>(this IEnumerable<T> enumerable, IEnumerable<T> elements,
            IEqualityComparer<T> equalityComparer = null)
        {
            // Each element of enumerable is checked against elements in turn, stopping at the
            // first match. An empty enumerable gives false, and elements is searched again for
            // every item checked.
            return enumerable.Any(y => elements.Contains(y, equalityComparer));
        }

        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector)
        {
            var seenKeys = new HashSet<TKey>();
            // HashSet.Add returns false for a key already seen, so the first element for each key
            // is kept and later ones are dropped, in source order.
            foreach (var element in source)
                if (seenKeys.Add(keySelector(element)))
                    yield return element;
        }

        public static TSource
            MinBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> selector)
        {
            return source.MinBy(selector, Comparer<TKey>.Default);
        }

        /// <summary>
        /// Only a strict less-than replaces the current minimum, so among equal keys the first
        /// element wins. An empty source throws InvalidOperationException, and unlike MaxBy a null
        /// comparer throws here instead of falling back to the default.
        /// </summary>
        public static TSource MinBy<TSource, TKey>(this IEnumerable<TSource> source,
            Func<TSource, TKey> selector, IComparer<TKey> comparer)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (selector == null) throw new ArgumentNullException(nameof(selector));
            if (comparer == null) throw new ArgumentNullException(nameof(comparer));
            using (var sourceIterator = source.GetEnumerator())
            {
                if (!sourceIterator.MoveNext())
                    throw new InvalidOperationException("Sequence was empty");
                var min = sourceIterator.Current;
                var minKey = selector(min);
                while (sourceIterator.MoveNext())
                {
                    var candidate = sourceIterator.Current;
                    var candidateProjected = selector(candidate);
                    if (comparer.Compare(candidateProjected, minKey) < 0)
                    {
                        min = candidate;
                        minKey = candidateProjected;
                    }
                }

                return min;
            }
        }

        public static TSource
            MaxBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> selector)
        {
            return source.MaxBy(selector, null);
        }

        public static TSource MaxBy<TSource, TKey>(this IEnumerable<TSource> source,
            Func<TSource, TKey> selector, IComparer<TKey> comparer)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (selector == null) throw new ArgumentNullException(nameof(selector));
            // A null comparer falls back to Comparer<TKey>.Default, which is how the two-argument
            // MaxBy works when it passes null.
            comparer = comparer ?? Comparer<TKey>.Default;
            using (var sourceIterator = source.GetEnumerator())
            {
                if (!sourceIterator.MoveNext())
                    throw new InvalidOperationException("Sequence contains no elements");
                var max = sourceIterator.Current;
                var maxKey = selector(max);
                while (sourceIterator.MoveNext())
                {
                    var candidate = sourceIterator.Current;
                    var candidateProjected = selector(candidate);
                    // Strict greater-than keeps the first of equal maxima. For example, keys [3,
                    // 5, 5] select the element at index 1.
                    if (comparer.Compare(candidateProjected, maxKey) > 0)
                    {
                        max = candidate;
                        maxKey = candidateProjected;
                    }
                }

                return max;
            }
        }

        public static IEnumerable<IEnumerable<T>> Batch<T>(this IEnumerable<T> source, int batchSize)
        {
            // Count enumerates the whole source once, and each batch is a lazy Skip and Take that
            // enumerates the source again. With 5 items and batchSize 2, batches start at indexes
            // 0, 2 and 4, and the last batch holds one item.
            var count = source.Count();

            for (var i = 0; i < count; i += batchSize)
                yield return source.Skip(i).Take(batchSize);
        }

        public static List<List<T>> Chunk<T>(this IEnumerable<T> source, int chunkSize)
        {
            // Integer division assigns indexes to groups: with chunkSize 3, indexes 0 to 2 go to
            // group 0 and 3 to 4 go to group 1, so 5 items give two lists of 3 and 2. GroupBy
            // keeps groups in first-seen order, so the chunks stay in source order.
            return source
                .Select((x, i) => new { Index = i, Value = x })
                .GroupBy(x => x.Index / chunkSize)
                .Select(x => x.Select(v => v.Value).ToList())
                .ToList();
        }
    }
}
