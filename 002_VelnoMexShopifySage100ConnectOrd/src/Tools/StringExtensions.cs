/*
 * String helpers for capitalizing, taking left or right parts, searching, splitting, joining, and
 * SmartFormat templating with a formatter borrowed from the shared pool.
 */
using SmartFormat;
using SmartFormat.Core.Parsing;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Tools;

public static class StringExtensions
{
    public static string Capitalize(this string s)
    {
        // Only the first character is uppercased, using the current culture, so "order" gives
        // "Order".
        if (string.IsNullOrEmpty(s))
        {
            return s;
        }

        var a = char.ToUpper(s[0]);

        if (s.Length == 1)
        {
            return a.ToString();
        }

        return $"{a}{s[1..]}";
    }

    public static bool Contains(this string s, string value, StringComparison comparisonType)
    {
        // Null or whitespace-only text gives false for any value, even an empty one.
        return !string.IsNullOrWhiteSpace(s) && s.IndexOf(value, 0, comparisonType) >= 0;
    }

    public static string Left(this string value, int length)
    {
        // A non-positive length or empty text gives "", and a length at or past the end returns
        // the whole string.
        if (length <= 0 || string.IsNullOrEmpty(value))
        {
            return "";
        }

        if (length >= value.Length)
        {
            return value;
        }

        return value[..length];
    }

    public static string Right(this string value, int length)
    {
        if (length <= 0 || string.IsNullOrEmpty(value))
        {
            return "";
        }

        // For example, "Shopify".Right(3) starts at 4 and gives "ify"; a length at or past the end
        // returns the whole text.
        var start = value.Length - length;
        return start <= 0 ? value : value.Substring(start, length);
    }

    public static string FormatWith(this string format, IFormatProvider provider, object source)
    {
        try
        {
            var formatter = RedwoodSmartFormatter.FormatterPool.Get();
            // The finally block returns the formatter to the pool even when formatting throws.
            try
            {
                return formatter.Format(provider, format, source);
            }
            finally
            {
                RedwoodSmartFormatter.FormatterPool.Return(formatter);
            }
        }
        catch (ParsingErrors e)
        {
            // SmartFormat parse errors are rethrown as FormatException, with the original error as
            // the inner exception.
            throw new FormatException("Could not parse input format.", e);
        }
    }

    public static string FormatWith(this string format, object source)
    {
        return format.FormatWith(null, source);
    }

    public static bool HasValue(this string s)
    {
        return !string.IsNullOrWhiteSpace(s);
    }

    public static bool IsNullOrEmpty(this string text)
    {
        return string.IsNullOrEmpty(text);
    }

    public static string[] SplitAndTrim(this string s, params string[] separator)
    {
        if (!s.HasValue())
        {
            // Null, empty or whitespace-only input yields null, not an empty array.
            return null;
        }

        return s.Split(separator, StringSplitOptions.RemoveEmptyEntries).Select(i => i.Trim()).ToArray();
    }

    public static string Join<T>(this IEnumerable<T> enumerable, string separator)
    {
        return string.Join(separator, enumerable);
    }
}
