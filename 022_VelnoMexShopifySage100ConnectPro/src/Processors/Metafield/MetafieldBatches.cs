namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Metafield;

/// <summary>
/// Splits metafield work into batches that stay within the number of entries sent to
/// Shopify in one call.
/// </summary>
internal static class MetafieldBatches
{
    /// <summary>
    /// The most entries sent in one call.
    /// </summary>
    public const int MaximumPerCall = 25;

    /// <summary>
    /// Splits the values at <see cref="MaximumPerCall"/> into the part that fits into one
    /// call and the rest.
    /// </summary>
    public static (IReadOnlyList<T> Head, IReadOnlyList<T> Tail) SplitAtLimit<T>(IReadOnlyList<T> values)
    {
        if (values.Count <= MaximumPerCall)
        {
            return (values, Array.Empty<T>());
        }

        return (values.Take(MaximumPerCall).ToArray(), values.Skip(MaximumPerCall).ToArray());
    }
}
