using System.Text.Json.Serialization;

namespace VelnoMex.Shopify.Sage100Connect.KeyImport.Sdk.Models;

/// <summary>
/// One selected option of a variant.
/// </summary>
public class ShopSelectedOption
{

    /// <summary>
    /// The option name.
    /// </summary>
    [JsonPropertyName("name")]
    public string? Name { get; init; }

    /// <summary>
    /// The option value.
    /// </summary>
    [JsonPropertyName("value")]
    public string? Value { get; init; }
}
