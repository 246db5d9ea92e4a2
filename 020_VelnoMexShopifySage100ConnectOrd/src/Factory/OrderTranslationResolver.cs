/*
 * Looks up a text by key and locale in a fixed entry list, trying the full locale, then its
 * language part, then the catch-all "*". For example, "de-CH" is tried as "de-CH", "de", "*", and
 * a null or blank locale tries only "*". Keys and locales compare case-insensitively, and the
 * first matching entry wins. Empty has no entries, so it always returns null.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Factory
{
    internal sealed class OrderTranslationResolver
    {
        private const string CatchAllLocale = "*";

        private readonly IReadOnlyList<OrderTranslationEntry> _entries;

        public OrderTranslationResolver(IReadOnlyList<OrderTranslationEntry> entries)
        {
            _entries = entries;
        }

        public static readonly OrderTranslationResolver Empty = new([]);

        public string? Resolve(string textKey, string? locale)
        {
            foreach (string localeCandidate in GetLocaleCandidates(locale))
            {
                OrderTranslationEntry? match = _entries.FirstOrDefault(x =>
                    string.Equals(x.TextKey, textKey, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(x.Locale, localeCandidate, StringComparison.OrdinalIgnoreCase));

                // A matching entry with blank text returns null at once, so a blank entry for
                // "de-CH" hides any "de" or "*" text.
                if (match != null)
                    return string.IsNullOrWhiteSpace(match.Text) ? null : match.Text;
            }

            return null;
        }

        private static IEnumerable<string> GetLocaleCandidates(string? locale)
        {
            if (!string.IsNullOrWhiteSpace(locale))
            {
                yield return locale;

                // A locale without '-' yields itself as its language, which is then skipped to
                // avoid trying it twice.
                string language = locale.Split('-')[0];
                if (!string.Equals(language, locale, StringComparison.OrdinalIgnoreCase))
                    yield return language;
            }

            yield return CatchAllLocale;
        }
    }
}
