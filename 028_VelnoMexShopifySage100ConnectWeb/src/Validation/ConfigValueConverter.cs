using System.Globalization;
using System.Text.RegularExpressions;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;
using VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors;

namespace VelnoMex.Shopify.Sage100Connect.Web.Validation;

/// <summary>
/// Converts configuration values between their display text, their typed SDK
/// value and their tri-state round-trip token. All formatting is invariant so
/// tokens remain stable across cultures.
/// </summary>
public static class ConfigValueConverter
{
    private static readonly TimeSpan PatternTimeout = TimeSpan.FromMilliseconds(100);

    /// <summary>Renders a value as its round-trip token. Null renders as null.</summary>
    public static string? ToTokenString(object? value)
    {
        return value switch
        {
            null => null,
            byte[] bytes => "0x" + Convert.ToHexString(bytes),
            DateTime dateTime => dateTime.ToString("O", CultureInfo.InvariantCulture),
            bool boolean => boolean ? "true" : "false",
            IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString()
        };
    }

    /// <summary>Converts a round-trip token back to a typed value using the column's declared kind.</summary>
    public static object? FromTokenString(string? token, ConfigColumnDescriptor column)
    {
        if (token is null)
            return null;

        if (column.IsConcurrencyToken && token.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            return Convert.FromHexString(token[2..]);

        return ConvertTyped(token, column.Kind);
    }

    /// <summary>
    /// Parses free text entered by the operator into a typed value, enforcing length and
    /// pattern restrictions. Returns false (with a message) when the text is not valid.
    /// </summary>
    public static bool TryParseInput(string? input, ConfigColumnDescriptor column, out object? value, out string? error)
    {
        value = null;
        error = null;
        var text = input?.Trim();

        if (string.IsNullOrEmpty(text))
        {
            if (column.IsNullable)
                return true;

            error = "Dieses Feld darf nicht leer sein.";
            return false;
        }

        if (column.MaxLength > 0 && column.Kind == ConfigColumnKind.Text && text.Length > column.MaxLength)
        {
            error = $"Der Wert darf höchstens {column.MaxLength} Zeichen lang sein.";
            return false;
        }

        if (column.ValuePattern is { } pattern &&
            !Regex.IsMatch(text, pattern, RegexOptions.CultureInvariant, PatternTimeout))
        {
            error = column.ValuePatternError ?? "Der Wert hat ein ungültiges Format.";
            return false;
        }

        try
        {
            value = ConvertTyped(text, column.Kind);
            return true;
        }
        catch (Exception)
        {
            error = "Der Wert hat ein ungültiges Format.";
            return false;
        }
    }

    private static object? ConvertTyped(string text, ConfigColumnKind kind)
    {
        return kind switch
        {
            ConfigColumnKind.Integer => long.Parse(text, CultureInfo.InvariantCulture),
            ConfigColumnKind.Decimal => decimal.Parse(text, NumberStyles.Number, CultureInfo.InvariantCulture),
            ConfigColumnKind.Money => decimal.Parse(text, NumberStyles.Number, CultureInfo.InvariantCulture),
            ConfigColumnKind.Boolean => ParseBool(text),
            ConfigColumnKind.DateTime => DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
            ConfigColumnKind.Guid => Guid.Parse(text),
            _ => text
        };
    }

    private static bool ParseBool(string text)
    {
        if (bool.TryParse(text, out var boolean))
            return boolean;

        var normalized = text.ToLowerInvariant();
        if (normalized is "1" or "-1" or "on" or "yes" or "ja")
            return true;
        if (normalized is "0" or "off" or "no" or "nein")
            return false;

        throw new FormatException("Unrecognised flag value.");
    }
}
