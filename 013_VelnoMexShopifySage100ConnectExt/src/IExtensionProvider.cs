/*
 * Chooses which manifests are active from the full set given.
 */
namespace VelnoMex.Shopify.Sage100Connect.Extensibility.Sdk;

public interface IExtensionProvider
{
    IEnumerable<ExtensionManifest> GetActiveExtensions(IEnumerable<ExtensionManifest> availableExtensions);
}
