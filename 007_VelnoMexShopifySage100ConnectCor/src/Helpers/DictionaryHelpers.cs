/*
 * Merges another dictionary into this one without overwriting any key that is already there.
 */
namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers
{
    public static class DictionaryHelpers
    {
        public static bool AddMultiple<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, Dictionary<TKey, TValue> other)
        {
            var result = true;

            foreach (var (key, value) in other)
            {
                // TryAdd leaves an existing value in place and returns false. For example, merging
                // {a, b} into {a} adds b, keeps the old a, and the method returns false.
                result &= dictionary.TryAdd(key, value);
            }

            return result;
        }
    }
}
