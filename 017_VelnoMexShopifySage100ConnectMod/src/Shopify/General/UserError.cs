namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.General;

/// <summary>
/// A validation failure the shop reports for a mutation: the input field path, the message and an optional code.
/// </summary>
public class UserError
{
    public string[]? Field { get; init; }

    public string? Message { get; init; }

    public string? Code { get; init; }

    public string GetMessage()
    {
        var field = Field is { Length: > 0 } ? string.Join(".", Field) + ": " : string.Empty;
        var code = string.IsNullOrWhiteSpace(Code) ? string.Empty : $" ({Code})";
        return field + Message + code;
    }

    public override string ToString() => GetMessage();
}
