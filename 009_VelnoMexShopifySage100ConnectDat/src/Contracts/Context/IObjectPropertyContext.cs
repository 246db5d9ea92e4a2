using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;

/// <summary>
/// Read/write operations for <see cref="IObjectProperty"/> (<c>Config.ObjectProperties</c> /
/// <c>Config.ProductPropertyList</c>).
/// </summary>
public interface IObjectPropertyContext
{
    Task<IObjectProperty[]> GetObjectPropertiesAsync(string modelName);

    /// <summary>
    /// Persists an update to an existing <see cref="ModelProperty"/>
    /// (<c>Config.ObjectProperties</c> / its joined <c>Config.ProductPropertyList</c>
    /// meta-definition).
    /// </summary>
    Task UpsertObjectPropertyAsync(ModelProperty modelProperty);
}
