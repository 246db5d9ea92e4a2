using System;
using System.Globalization;

using Sagede.OfficeLine.Engine;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Helper
{
    /// <summary>
    /// Converts values read from the configured sources (extension members and Shopify
    /// metafield texts) into the representation a Sage 100 USER field expects.
    /// </summary>
    /// <remarks>
    /// Sage represents boolean USER fields as the integers 0 (false) and -1 (true).
    /// <br />
    /// Date/time texts without an offset are read as UTC and converted to local time.
    /// </remarks>
    public static class AdditionalFieldValueConverter
    {
        public const int SageTrue = -1;
        public const int SageFalse = 0;

        /// <summary>
        /// Appended to a shortened text so that the shortening is evident.
        /// </summary>
        public const string TruncationMarker = "...";

        /// <summary>
        /// Tries to convert <paramref name="rawValue"/> into a value suitable for a USER field
        /// of type <paramref name="targetType"/>.
        /// </summary>
        /// <returns><c>true</c> if a suitable conversion exists; <paramref name="value"/> holds the
        /// result.</returns>
        public static bool TryConvert(UserDefinedFieldType targetType, object rawValue, out object value)
        {
            value = null;

            switch (targetType)
            {
                case UserDefinedFieldType.Text:
                    value = AsText(rawValue);
                    return true;

                case UserDefinedFieldType.YesNo:
                    return TryAsBoolean(rawValue, out var flag) && ((value = flag ? SageTrue : SageFalse) != null || true);

                case UserDefinedFieldType.Number:
                    if (rawValue is short number)
                    {
                        value = number;
                        return true;
                    }
                    return short.TryParse(AsText(rawValue), NumberStyles.Integer, CultureInfo.InvariantCulture, out number) && ((value = number) != null || true);

                case UserDefinedFieldType.Key:
                    if (rawValue is int key)
                    {
                        value = key;
                        return true;
                    }
                    return int.TryParse(AsText(rawValue), NumberStyles.Integer, CultureInfo.InvariantCulture, out key) && ((value = key) != null || true);

                case UserDefinedFieldType.Currency:
                    if (rawValue is decimal cur)
                    {
                        value = cur;
                        return true;
                    }
                    return decimal.TryParse(AsText(rawValue), NumberStyles.Number, CultureInfo.InvariantCulture, out cur) && ((value = cur) != null || true);

                case UserDefinedFieldType.DateTime:
                    if (rawValue is DateTime dateTime)
                    {
                        value = dateTime;
                        return true;
                    }
                    return TryAsDate(AsText(rawValue), out var date) && ((value = date) != null || true);

                default:
                    return false;
            }
        }

        /// <summary>
        /// Shortens a text value to the declared length limit of the receiving field.
        /// </summary>
        /// <remarks>
        /// The value is trimmed first. Only text that is too long is shortened; the shortened text
        /// ends with <see cref="TruncationMarker"/> if the limit leaves room for it.
        /// </remarks>
        /// <param name="text">The text value.</param>
        /// <param name="size">The declared field length; <c>0</c> or less means "no limit known".</param>
        /// <param name="wasShortened"><c>true</c> if the value exceeded the limit and the result is shortened.</param>
        /// <returns>The text value fit to the field's length limit.</returns>
        public static string Shorten(string text, int size, out bool wasShortened)
        {
            wasShortened = false;

            var trimmed = text?.Trim();
            if (string.IsNullOrEmpty(trimmed) || size <= 0 || trimmed.Length <= size)
                return trimmed;

            wasShortened = true;
            if (size <= TruncationMarker.Length)
                return trimmed.Substring(0, size);

            return trimmed.Substring(0, size - TruncationMarker.Length) + TruncationMarker;
        }

        /// <summary>
        /// Adapts a value to the given CLR type.
        /// </summary>
        /// <remarks>
        /// Boolean targets are derived from the numeric value, so that any non-zero value
        /// (e.g. -1 or 1) yields <c>true</c>.
        /// </remarks>
        /// <returns>The value fit to <paramref name="dataType"/>; <c>null</c> values and untyped targets are passed through unchanged.</returns>
        public static object AdaptToDataType(object value, Type dataType)
        {
            if (value == null || dataType == null || dataType == typeof(object))
                return value;

            var underlyingType = Nullable.GetUnderlyingType(dataType) ?? dataType;

            if (underlyingType.IsInstanceOfType(value))
                return value;

            if (underlyingType == typeof(bool))
                return Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0L;

            return Convert.ChangeType(value, underlyingType, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The culture-independent text representation of a value.
        /// </summary>
        public static string AsText(object value)
        {
            switch (value)
            {
                case null: return null;
                case string text: return text;
                case IFormattable formattable: return formattable.ToString(null, CultureInfo.InvariantCulture);
                default: return value.ToString();
            }
        }

        private static bool TryAsBoolean(object rawValue, out bool flag)
        {
            if (rawValue is bool boolean)
            {
                flag = boolean;
                return true;
            }

            var text = AsText(rawValue)?.Trim();
            if (bool.TryParse(text, out flag))
                return true;

            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number))
            {
                flag = number != 0;
                return true;
            }

            return false;
        }

        private static bool TryAsDate(string text, out DateTime date)
        {
            // Values carrying an offset/'Z' keep it; plain values are assumed UTC. The result is
            // converted to local time.
            if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var utc))
            {
                date = utc.ToLocalTime();
                return true;
            }

            date = default;
            return false;
        }
    }
}
