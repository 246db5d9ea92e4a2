using System.Globalization;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Metafield;

/// <summary>
/// Checks a catalogued metafield value against the type Shopify names for it before the
/// write is submitted, and names what is wrong when the two disagree.
/// </summary>
internal static class MetafieldValueValidator
{
    // A culture decides whether one thousand is written "1.000" or "1,000", so a number
    // is accepted only as a plain invariant string without grouping separators.
    private const NumberStyles PlainNumber = NumberStyles.AllowLeadingSign
        | NumberStyles.AllowDecimalPoint;

    // The fraction of a second and the offset are optional.
    private static readonly string[] DateTimeFormats =
    {
        "yyyy-MM-ddTHH:mm:ss",
        "yyyy-MM-ddTHH:mm:ssK",
        "yyyy-MM-ddTHH:mm:ss.FFFFFFF",
        "yyyy-MM-ddTHH:mm:ss.FFFFFFFK"
    };

    // Shopify rejects everything else a value like this could carry.
    private static readonly string[] UrlSchemes = { "http", "https", "mailto", "sms", "tel" };

    /// <summary>
    /// Names what is wrong with a value, or returns <see langword="null"/> when the value
    /// is one Shopify would store under the given definition type.
    /// </summary>
    public static string? Validate(string valueType, string value)
    {
        return valueType.Trim().ToLowerInvariant() switch
        {
            "single_line_text_field" => ValidateSingleLine(value),
            "multi_line_text_field" => null,
            "date" => ValidateDate(value),
            "date_time" => ValidateDateTime(value),
            "number_integer" => ValidateInteger(value),
            "number_decimal" => ValidateDecimal(value),
            "boolean" => ValidateBoolean(value),
            "url" => ValidateUrl(value),
            _ => null
        };
    }

    private static string? ValidateSingleLine(string value)
    {
        if (!value.Contains('\n') && !value.Contains('\r'))
        {
            return null;
        }

        return "the value contains a line break, which does not belong in a single-line field. "
            + "Catalogue the key as 'multi_line_text_field' if the source really is multi-line.";
    }

    private static string? ValidateDate(string value)
    {
        // A full timestamp is accepted as well as a plain date.
        if (DateTime.TryParseExact(
                value,
                "yyyy-MM-dd",
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out _))
        {
            return null;
        }

        return ValidateDateTime(value) is null
            ? null
            : $"'{value}' is not a date in YYYY-MM-DD format, which is the form Shopify names for "
            + "a metafield of type 'date'.";
    }

    private static string? ValidateDateTime(string value)
    {
        if (!DateTime.TryParseExact(
                value,
                DateTimeFormats,
                CultureInfo.InvariantCulture,
                DateTimeStyles.RoundtripKind,
                out _))
        {
            return $"'{value}' is not a timestamp in YYYY-MM-DDTHH:MM:SS format (for example "
                + "2026-09-01T14:30:00), which is what Shopify names for a metafield of type "
                + "'date_time'. The seconds are mandatory.";
        }

        return null;
    }

    private static string? ValidateInteger(string value)
    {
        if (decimal.TryParse(value, PlainNumber, CultureInfo.InvariantCulture, out decimal number)
            && number == Math.Truncate(number))
        {
            return null;
        }

        return $"'{value}' is not a whole number. Catalogue the key as 'number_decimal' if the "
            + "source carries decimals, and note that Shopify expects a decimal POINT.";
    }

    private static string? ValidateDecimal(string value)
    {
        if (decimal.TryParse(value, PlainNumber, CultureInfo.InvariantCulture, out _))
        {
            return null;
        }

        return $"'{value}' is not a decimal number with a decimal POINT, which is the form "
            + "Shopify expects regardless of the shop's language.";
    }

    private static string? ValidateBoolean(string value)
    {
        bool isTrue = value.Equals("true", StringComparison.OrdinalIgnoreCase) || value == "1";
        bool isFalse = value.Equals("false", StringComparison.OrdinalIgnoreCase) || value == "0";

        return isTrue || isFalse
            ? null
            : $"'{value}' is not 'true', 'false', '1' or '0'. Sage stores a flag as 0/-1, and "
            + "Shopify refuses -1, so the view has to translate it.";
    }

    private static string? ValidateUrl(string value)
    {
        if (!Uri.TryCreate(value, UriKind.Absolute, out Uri? uri)
            || !UrlSchemes.Contains(uri.Scheme, StringComparer.OrdinalIgnoreCase))
        {
            return $"'{value}' is not an absolute address with one of the schemes Shopify accepts "
                + $"({string.Join(", ", UrlSchemes)}).";
        }

        return null;
    }
}
