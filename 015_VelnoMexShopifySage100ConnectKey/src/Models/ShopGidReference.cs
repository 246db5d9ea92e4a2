using System.Text.Json.Serialization;

namespace VelnoMex.Shopify.Sage100Connect.KeyImport.Sdk.Models;

/// <summary>
/// A reference to a Shopify object by its GID.
/// </summary>
public class ShopGidReference
{

    /// <summary>
    /// The GID.
    /// </summary>
    [JsonPropertyName("id")]
    public string? Id { get; init; }
}
