/*
 * Memoizes model-relationship lookups in three case-insensitive concurrent dictionaries: direct
 * children, parents, and a flattened recursive child list. Reads are plain TryGetValue calls and
 * writes use TryAdd, so the first array stored under a name is kept.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;

namespace VelnoMex.Shopify.Sage100Connect.Model.Provider.Cache;

internal class ModelRelationCache
{
    // Key: Parent, Value: Children
    private readonly ConcurrentDictionary<string, string[]> _parentToChildren = new(StringComparer.OrdinalIgnoreCase);

    // Key: Child, Value: Parents
    private readonly ConcurrentDictionary<string, string[]> _childrenToParent = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Key: model name, Value: its flattened descendant names, held apart from the direct-children
    /// map because the same name maps to a different list here.
    /// </summary>
    private readonly ConcurrentDictionary<string, string[]> _recursiveCache = new(StringComparer.OrdinalIgnoreCase);

    public bool TryGetChildren(string modelName, [NotNullWhen(true)] out string[]? children)
    {
        // Stored arrays are returned by reference, so a caller that changes one changes the cached
        // entry for every later caller.
        if (!_parentToChildren.TryGetValue(modelName, out children))
        {
            return false;
        }

        return true;
    }

    public bool TryGetParents(string modelName, [NotNullWhen(true)] out string[]? parents)
    {
        if (!_childrenToParent.TryGetValue(modelName, out parents))
        {
            return false;
        }

        return true;
    }

    public bool TryGetRecursiveMapping(string modelName, [NotNullWhen(true)] out string[]? children)
    {
        if (_recursiveCache.TryGetValue(modelName, out children))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// A second add for a name already present, even in different letter case, is ignored and the
    /// earlier array stays.
    /// </summary>
    public void TryAddChildrenMapping(string modelName, string[] children)
    {
        _parentToChildren.TryAdd(modelName, children);
    }

    public void TryAddParentMapping(string modelName, string[] parents)
    {
        _childrenToParent.TryAdd(modelName, parents);
    }

    public void TryAddRecursiveChildrenMapping(string modelName, string[] mapping)
    {
        _recursiveCache.TryAdd(modelName, mapping);
    }
}
