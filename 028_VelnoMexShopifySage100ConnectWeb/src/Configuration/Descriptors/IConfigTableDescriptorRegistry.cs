namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors;

/// <summary>
/// Provides access to registered configuration table descriptors.
/// </summary>
public interface IConfigTableDescriptorRegistry
{
    /// <summary>
    /// Gets all registered configuration table descriptors.
    /// </summary>
    IReadOnlyList<ConfigTableDescriptor> All { get; }

    /// <summary>
    /// Finds a descriptor by its unique key.
    /// </summary>
    ConfigTableDescriptor? Find(string key);
}
