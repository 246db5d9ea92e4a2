/*
 * Serves model metadata by model name: data object templates, which may be null, and primary key
 * definitions. Object operations are read either all at once or one per model, found by
 * description or by MethodType.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Factory;

/// <summary>
/// A factory that caches data objects.
/// </summary>
public interface ICachedDataFactory
{
    Task<IDataObjectTemplate?> GetDataObjectTemplateAsync(string modelName);

    Task<IPrimaryKeyDefinition> GetPrimaryKeyDefinitionAsync(string modelName);

    Task<IEnumerable<IObjectOperation>> GetObjectOperationsAsync();

    Task<IObjectOperation?> GetObjectOperationAsync(string modelName, string description);

    Task<IObjectOperation?> GetObjectOperationAsync(string modelName, Data.Core.Sdk.Const.MethodType methodType);
}
