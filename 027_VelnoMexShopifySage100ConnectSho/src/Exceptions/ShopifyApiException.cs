/*
 * Exception for failed Shopify API calls. It keeps the raw query, errors, user errors and
 * variables as properties, and it folds the non-blank text parts into the message. An optional
 * payload can be attached when the exception is created and read back as a typed value.
 */
using System.Text;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Exceptions;

public class ShopifyApiException : Exception
{
    public ShopifyApiException(string message,
        string rawQuery,
        string errors,
        string userErrors,
        object variables,
        Exception? innerException = null)
        : base(CombineMessage(message, rawQuery, errors, userErrors), innerException)
    {
        UserErrors = userErrors;
        Variables = variables;
        RawQuery = rawQuery;
        Errors = errors;
    }

    public string RawQuery { get; }
    public string Errors { get; }
    public string UserErrors { get; }

    public object? Payload { get; init; }

    /// <summary>
    /// Uses 'as' rather than a cast, so it returns null both when no payload was set and when the
    /// payload is not a T.
    /// </summary>
    public T? GetPayload<T>() where T : class => Payload as T;
    public object? Variables { get; }

    /// <summary>
    /// Builds labelled sections, with Message always first. Errors, User Errors and Raw Query
    /// follow only when they are not null or whitespace, each after a blank line. For example, with
    /// blank errors the text is the Message section, a blank line, User Errors, a blank line and
    /// Raw Query. Variables never appear in the text.
    /// </summary>
    private static string CombineMessage(string message, string rawQuery, string errors, string userErrors)
    {
        var m = new StringBuilder();
        m.AppendLine("Message:").AppendLine(message);

        if (!string.IsNullOrWhiteSpace(errors))
        {
            m.AppendLine().AppendLine("Errors:").AppendLine(errors);
        }

        if (!string.IsNullOrWhiteSpace(userErrors))
        {
            m.AppendLine().AppendLine("User Errors:").AppendLine(userErrors);
        }

        if (!string.IsNullOrWhiteSpace(rawQuery))
        {
            m.AppendLine().AppendLine("Raw Query:").AppendLine(rawQuery);
        }

        return m.ToString();
    }
}
