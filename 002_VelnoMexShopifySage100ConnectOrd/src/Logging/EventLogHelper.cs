/*
 * Builds a multi-line text body from a LoggingModel by repeated string appends: a header with shop
 * and service ids, a metadata block, the message, and exception details. Each method takes the
 * text so far and returns it extended, so the order of calls sets the order of the sections.
 * Metadata keys matching "Exception~" plus digits are kept out of the metadata block and printed
 * in the exception section instead, sorted by their number. Parts are joined with "\n". Break
 * helpers add nothing to empty text, so starting from an empty string never produces leading blank
 * lines.
 */
using System.Text.RegularExpressions;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging.Model;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Tools;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging;

internal static class EventLogHelper
{
    /// <summary>
    /// IsMatch is unanchored, so any key containing "Exception~" matches, including "MyException~3"
    /// and "Exception~" with no digits.
    /// </summary>
    private static readonly Regex ExceptionKeyRegex = new("Exception~[0-9]*", RegexOptions.Compiled);

    internal static string AppendHeaders(string message, LoggingModel loggingModel)
    {
        // A null id becomes an empty string, which AppendIfNotNullOrEmpty skips, so a missing id
        // adds no line at all.
        var shopId = loggingModel.ShopId?.ToString() ?? "";
        var serviceId = loggingModel.ServiceId?.ToString() ?? "";

        message = AppendIfNotNullOrEmpty(message, shopId, nameof(LoggingModel.ShopId));
        message = AppendIfNotNullOrEmpty(message, serviceId, nameof(LoggingModel.ServiceId));

        return message;
    }

    internal static string AppendMetadata(string message, LoggingModel loggingModel)
    {
        // Exception keys and empty values are dropped here; if nothing remains, no "Metadata:"
        // heading is written.
        var metadata = loggingModel.Metadata.Data
            .Where(m => !IsExceptionKey(m.Key) && !m.Value.IsNullOrEmpty())
            .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

        if (metadata.Any())
        {
            message = AppendNewParagraph(message);
            message = Append(message, "Metadata:");

            foreach (var (k, v) in metadata)
            {
                // Each entry becomes a tab-indented "key: value" line, for example "\tOrderId:
                // 42".
                message = AppendIndentedIfNotNullOrEmpty(message, v, k);
            }
        }

        return message;
    }

    internal static string AppendMessage(string result, LoggingModel loggingModel)
    {
        result = AppendNewParagraph(result);
        result = Append(result, "Message:");
        // A null message still adds a line break after the heading, because Append does not skip
        // empty additions.
        result = Append(result, loggingModel.Message ?? "");
        return result;
    }

    internal static string AppendExceptionDetails(string result, LoggingModel loggingModel)
    {
        result = AppendNewParagraph(result);
        // Keys sort by their parsed number and then by full text, so "Exception~2" comes before
        // "Exception~10", which plain string order would reverse.
        var exceptionKeys = loggingModel.Metadata.Data.Keys
            .Where(key => IsExceptionKey(key))
            .OrderBy(key => GetExceptionNumber(key))
            .ThenBy(key => key);

        short exceptionIndex = 1;
        foreach (var key in exceptionKeys)
        {
            // From the second key on, this newline plus Append's own newline leaves one blank line
            // between entries.
            if (exceptionIndex > 1)
            {
                result = AppendNewLine(result);
            }

            var value = loggingModel.GetMetadataValue(key);
            if (value != null)
            {
                result = AppendIfNotNullOrEmpty(result, value, key);
            }

            exceptionIndex++;
        }

        return result;
    }

    /// <summary>
    /// Walks the exception and its InnerException chain from the outside in. Each level is written
    /// as "Exception~n: message", with the stack trace on the next line. The outermost exception is
    /// numbered 1, so the keys match the form the model-based overload recognizes.
    /// </summary>
    internal static string AppendExceptionDetails(string result, Exception exception)
    {
        result = AppendNewParagraph(result);
        short exceptionCounter = 1;
        while (exception != null)
        {
            if (exceptionCounter > 1)
            {
                result = AppendNewLine(result);
            }

            result = AppendIfNotNullOrEmpty(result, $"{exception.Message}{Environment.NewLine}{exception.StackTrace}",
                $"{nameof(Exception)}~{exceptionCounter}");

            exception = exception.InnerException;
            exceptionCounter++;
        }

        return result;
    }


    private static string AppendIfNotNullOrEmpty(string message, string addition, string additionTitle)
    {
        return addition.IsNullOrEmpty() ? message : Append(message, addition, additionTitle);
    }

    private static string Append(string message, string addition)
    {
        // With empty text the addition starts the text; otherwise it goes on a new line.
        return string.IsNullOrEmpty(message) ? addition : $"{message}\n{addition}";
    }

    private static string Append(string message, string addition, string additionTitle)
    {
        return Append(message, $"{additionTitle}: {addition}");
    }

    private static string AppendIndentedIfNotNullOrEmpty(string message, string addition, string additionTitle)
    {
        return addition.IsNullOrEmpty() ? message : AppendIndented(message, addition, additionTitle);
    }

    private static string AppendIndented(string message, string addition, string additionTitle)
    {
        return Append(message, $"\t{additionTitle}: {addition}");
    }

    /// <summary>
    /// Adds two newlines, and the next Append adds a third, so the next section starts after two
    /// blank lines.
    /// </summary>
    private static string AppendNewParagraph(string message)
    {
        return string.IsNullOrEmpty(message) ? message : $"{message}\n\n";
    }

    private static string AppendNewLine(string message)
    {
        return string.IsNullOrEmpty(message) ? message : $"{message}\n";
    }

    private static bool IsExceptionKey(string key)
    {
        return ExceptionKeyRegex.IsMatch(key);
    }

    private static int GetExceptionNumber(string key)
    {
        var matchValue = ExceptionKeyRegex.Match(key).Value;
        // Takes the digits after the tilde in the first match, so "Exception~12" gives 12; a bare
        // "Exception~" parses as 0.
        var digits = matchValue.Substring(matchValue.IndexOf('~') + 1);
        return int.TryParse(digits, out var number) ? number : 0;
    }
}
