/*
 * Holds one error's field path, message and optional code, rendering fields comma-joined before
 * the message, e.g. ["a","b"] and "bad" give "a, b: bad".
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Models.Bulk;

public record UserError
{
    public UserError(string[] fields, string message)
    {
        Field = fields;
        Message = message;
    }

    public string[] Field { get; init; }

    public string Message { get; }

    public string? Code { get; set; }

    public override string ToString()
    {
        // Without fields only the message is returned, with null becoming empty text.
        if (Field.IsNullOrEmpty())
            return Message ?? string.Empty;
        return string.Join(", ", Field) + ": " + Message;
    }
}
