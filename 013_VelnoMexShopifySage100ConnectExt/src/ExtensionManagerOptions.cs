/*
 * Settable options for an extensions path, a provider and an initializer, each of which may stay
 * null.
 */
namespace VelnoMex.Shopify.Sage100Connect.Extensibility.Sdk;

public sealed class ExtensionManagerOptions
{
    public string? ExtensionsPath { get; set; }

    public IExtensionProvider? Provider { get; set; }

    public IExtensionInitializer? Initializer { get; set; }
}
