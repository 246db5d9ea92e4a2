namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.Media;

using System;
using System.Collections.Generic;
using System.Linq;
using Data.Context.Sdk.Contracts.Media;

/// <summary>
/// Chooses the preparation that handles the article images of one shop: the
/// article image preparations self-select by shop, so the selector only picks
/// among the candidates that claim the shop and fails without one.
/// </summary>
public static class ArticleImagePreparationSelector
{
    /// <summary>
    /// Picks the preparation of a shop.
    /// </summary>
    /// <param name="candidates">All registered article image preparations.</param>
    /// <param name="shopId">The shop.</param>
    /// <exception cref="InvalidOperationException">No preparation claims the shop.</exception>
    public static IArticleImagePreparation Select(IReadOnlyCollection<IArticleImagePreparation> candidates, short shopId)
    {
        return candidates
            .Where(x => x.CanPrepare(shopId))
            .OrderBy(x => x.Priority)
            .FirstOrDefault()
            ?? throw new InvalidOperationException($"No article image preparation claims shop {shopId}. Without one no image can be transferred.");
    }
}
