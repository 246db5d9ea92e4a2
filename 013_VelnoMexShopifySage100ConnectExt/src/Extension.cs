/*
 * Pairs a manifest with its loaded entry assembly; SystemName is read from the manifest.
 */
using System.Reflection;

namespace VelnoMex.Shopify.Sage100Connect.Extensibility.Sdk;

public sealed class Extension
{
    public required ExtensionManifest Manifest { get; init; }

    public required Assembly EntryAssembly { get; init; }

    public string SystemName => Manifest.SystemName;
}
