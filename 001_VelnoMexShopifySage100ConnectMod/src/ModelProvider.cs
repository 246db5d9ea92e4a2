/*
 * Answers model-structure questions by reflecting over the public classes exported from the
 * assembly that holds Product. A model name is resolved to a type, and its public instance
 * properties typed as non-primitive classes under the VelnoMex prefix are taken as its children.
 * Those property names are fed back in as model names to walk the tree depth-first. Direct and
 * flattened child lists are stored in the shared ModelRelationCache, so repeat lookups of a found
 * model skip reflection, while unknown names are rescanned on every call.
 */
using System.Reflection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.ModelAnalysis;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Provider.Cache;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Product;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Model.Provider;

internal class ModelProvider : IModelAnalyzer
{
    /// <summary>
    /// Inherited public properties are included; static and non-public ones are skipped.
    /// </summary>
    private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public;

    private readonly ILogger<ModelProvider> _logger;
    private readonly ModelRelationCache _modelRelationCache;

    public ModelProvider(ILogger<ModelProvider> logger, ModelRelationCache modelRelationCache)
    {
        _modelRelationCache = modelRelationCache;
        _logger = logger;
    }

    public string[] GetDirectChildren(string modelName)
    {
        if (_modelRelationCache.TryGetChildren(modelName, out var children))
        {
            return children;
        }

        var modelType = GetModelType(modelName);

        if (modelType is null)
        {
            // Returning before the cache add means an unknown name is resolved again on every
            // call.
            return [];
        }

        var directParentProperties = GetModelProperties(modelType,
                x =>
                {
                    var propertyType = x.PropertyType;

                    // Strings and collections such as List<T> have full names under System and
                    // fail the prefix test, so only the project's own classes count as children.
                    return propertyType is not null
                           && propertyType.IsClass
                           && !propertyType.IsPrimitive
                           && x.PropertyType.FullName.StartsWith("VelnoMex");
                })
            .Select(x => x.Name).ToArray();

        _modelRelationCache.TryAddChildrenMapping(modelName, directParentProperties);

        return directParentProperties;
    }

    public string[] GetChildrenFlatRecursive(string modelName)
    {
        if (_modelRelationCache.TryGetRecursiveMapping(modelName, out var mapping))
        {
            return mapping;
        }

        // Example: if A has children B and C and B has child D, the result is [B, C, D], with
        // direct children first and then each child's descendants in order.
        var flatMap = GetChildrenRecursive(modelName).ToArray();
        _modelRelationCache.TryAddRecursiveChildrenMapping(modelName, flatMap);

        return flatMap;
    }

    public ModelProperty[] GetModelProperties(string modelName)
    {
        var modelType = GetModelType(modelName);

        if (modelType is null)
        {
            return [];
        }

        return GetModelProperties(modelType)
            .Select(p => new ModelProperty(modelName,
                p.Name,
                p.PropertyType,
                Nullable.GetUnderlyingType(p.PropertyType) is not null,
                false)).ToArray();
    }

    private List<string> GetChildrenRecursive(string modelName)
    {
        return GetChildrenRecursive(modelName, new HashSet<string>(StringComparer.OrdinalIgnoreCase));
    }

    private List<string> GetChildrenRecursive(string modelName, HashSet<string> visited)
    {
        // The set holds only the names on the current path, so meeting one again means a cycle and
        // that branch stops.
        if (!visited.Add(modelName))
        {
            return [];
        }

        var children = GetDirectChildren(modelName);

        if (children.IsNullOrEmpty())
        {
            visited.Remove(modelName);
            return [];
        }

        var result = new List<string>(children);

        foreach (var child in children)
        {
            result.AddRange(GetChildrenRecursive(child, visited));
        }

        // Removing the name on the way out lets a model reached through two branches be expanded
        // under each, so it can appear more than once in the result.
        visited.Remove(modelName);
        return result;
    }

    private static Type? GetModelType(string modelName)
    {
        var erpAssembly = Assembly.GetAssembly(typeof(Product));

        if (erpAssembly is null)
        {
            return null;
        }

        // Every exported type is scanned on each call, and if two classes share a name ignoring
        // case, the first one returned wins.
        return erpAssembly.GetExportedTypes()
            .Where(x => x.IsClass)
            .FirstOrDefault(x => x.Name.Equals(modelName, StringComparison.OrdinalIgnoreCase));
    }

    private static PropertyInfo[] GetModelProperties(Type modelType, Func<PropertyInfo, bool>? constraints = null)
    {
        var modelProperties = modelType.GetProperties(Flags);

        if (constraints is null)
        {
            return modelProperties;
        }

        return modelProperties.Where(constraints).ToArray();
    }
}
