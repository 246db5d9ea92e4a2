using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer.Models;
using System;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Media;

/// <summary>
/// Decides whether a product's Shopify media is in step with the image file behind it.
/// </summary>
internal static class ProductMediaRebuild
{
    /// <summary>
    /// True when the image is newer than the media taken from it, which is when the
    /// media has to be removed and uploaded again.
    /// </summary>
    /// <remarks>
    /// A missing timestamp on either side keeps the media as it is.
    /// </remarks>
    internal static bool IsOutdated(DateTime? fileLastWriteAt, DateTime? mediaCreatedAt)
    {
        if (!fileLastWriteAt.HasValue || !mediaCreatedAt.HasValue)
        {
            return false;
        }

        return fileLastWriteAt.Value > mediaCreatedAt.Value;
    }

    internal static bool IsOutdated(ProductMedia model)
    {
        return IsOutdated(model.FileLastWriteAt, model.MediaCreatedAt);
    }
}
