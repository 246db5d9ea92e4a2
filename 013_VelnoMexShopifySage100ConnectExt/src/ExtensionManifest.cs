/*
 * Holds extension metadata for System.Text.Json; the serializer skips the JsonIgnore properties,
 * so code must set them.
 */
using System.Text.Json.Serialization;

namespace VelnoMex.Shopify.Sage100Connect.Extensibility.Sdk;

public class ExtensionManifest
{
    public string SystemName { get; set; } = string.Empty;

    public string? MinAppVersion { get; set; }

    public string EntryAssembly { get; set; } = string.Empty;

    public string[] Dependencies { get; set; } = Array.Empty<string>();

    [JsonIgnore]
    public string DirectoryPath { get; set; } = string.Empty;

    [JsonIgnore]
    public string EntryAssemblyPath => Path.Combine(DirectoryPath, EntryAssembly);
}
