namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.Media;

using System;
using System.Threading.Tasks;
using Core.Sdk.Exceptions;
using Data.Context.Sdk.Contracts.Media;

/// <summary>
/// Before any image is transferred the storage of the responsible image
/// preparation proves itself available. An unavailable storage aborts the run
/// while nothing has been sent.
/// </summary>
public static class ImageStorageGate
{
    /// <summary>
    /// Demands the availability of an image storage before the run proceeds.
    /// </summary>
    /// <param name="preparation">The preparation of the shop.</param>
    /// <param name="shopId">The shop the run handles.</param>
    /// <exception cref="ImageStoreUnavailableException">
    /// The storage is not available.
    /// </exception>
    public static async Task EnsureAvailableAsync(IArticleImagePreparation preparation, short shopId)
    {
        if (await preparation.IsStorageAvailableAsync(shopId))
        {
            return;
        }

        throw new ImageStoreUnavailableException(
            $"The image storage of '{preparation.Name}' reports itself unavailable for shop {shopId}.",
            preparation.Name);
    }
}
