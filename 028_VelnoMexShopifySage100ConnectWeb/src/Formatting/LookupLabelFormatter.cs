namespace VelnoMex.Shopify.Sage100Connect.Web.Formatting;

/// <summary>
/// Joins a stored key and what it stands for into one caption: "value — label".
/// </summary>
public static class LookupLabelFormatter
{
    public static string Combine(string value, string? label) =>
        string.IsNullOrWhiteSpace(label) || string.Equals(label.Trim(), value, StringComparison.OrdinalIgnoreCase)
            ? value
            : $"{value} — {label.Trim()}";
}
