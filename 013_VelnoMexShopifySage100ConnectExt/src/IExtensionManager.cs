/*
 * Exposes loaded extensions and diagnostics, with lookup by system name or by type.
 */
namespace VelnoMex.Shopify.Sage100Connect.Extensibility.Sdk;

public interface IExtensionManager
{
    IReadOnlyCollection<Extension> Extensions { get; }

    IReadOnlyList<string> Diagnostics { get; }

    Extension? GetExtension(string systemName);

    Extension? GetExtension(Type type);
}
