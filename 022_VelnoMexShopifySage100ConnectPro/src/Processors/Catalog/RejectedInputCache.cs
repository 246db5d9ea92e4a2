/*
 * Stores at most one rejected value per entity id, and later IsRejected calls are checked against
 * it.
 */
using System.Collections.Concurrent;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Catalog;

internal sealed class RejectedInputCache
{
    private readonly ConcurrentDictionary<int, string> _rejectedValues = new();

    public bool IsRejected(int entityId, string value) =>
        _rejectedValues.TryGetValue(entityId, out var rejectedValue) &&
        string.Equals(rejectedValue, Normalize(value), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Overwrites any earlier entry, so only the latest rejection for an entity still matches.
    /// </summary>
    public void Remember(int entityId, string value) =>
        _rejectedValues[entityId] = Normalize(value);

    /// <summary>
    /// Null is stored as empty, so " ABC " later matches "abc".
    /// </summary>
    private static string Normalize(string value) => value?.Trim() ?? string.Empty;
}
