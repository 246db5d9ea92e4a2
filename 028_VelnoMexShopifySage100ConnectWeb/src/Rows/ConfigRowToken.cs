namespace VelnoMex.Shopify.Sage100Connect.Web.Rows;

/// <summary>
/// Tri-state row identity carried between the UI and the server. The <see cref="Values"/>
/// dictionary maps keyset column name → round-trip token string.
/// </summary>
public sealed class ConfigRowToken
{
    public string Key { get; init; } = string.Empty;

    public Dictionary<string, string> Values { get; init; } = new();
}
