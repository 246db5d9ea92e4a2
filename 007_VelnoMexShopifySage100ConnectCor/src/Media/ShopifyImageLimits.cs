namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk.Media
{
    /// <summary>
    /// Checks an image against <see cref="ImageLimitOptions"/>, deciding locally
    /// what Shopify would otherwise only decide after accepting the upload.
    /// </summary>
    public static class ShopifyImageLimits
    {
        /// <summary>
        /// Explains why an image would be refused, or returns null when it would
        /// be accepted. Only limits with a known reading are checked.
        /// </summary>
        public static string? FindViolation(ImageDimensions? dimensions, long? lengthInBytes, ImageLimitOptions options)
        {
            var pixelViolation = FindPixelViolation(dimensions, options);

            if (pixelViolation is not null)
            {
                return pixelViolation;
            }

            return FindSizeViolation(lengthInBytes, options);
        }

        private static string? FindPixelViolation(ImageDimensions? dimensions, ImageLimitOptions options)
        {
            if (dimensions is null || options.MaxMegapixels <= 0)
            {
                return null;
            }

            if (dimensions.Megapixels <= options.MaxMegapixels)
            {
                return null;
            }

            return $"{dimensions.Width}x{dimensions.Height} pixels are {dimensions.Megapixels:0.0} megapixels and exceed " +
                   $"the permitted {options.MaxMegapixels:0.#} megapixels. Shopify refuses the image with " +
                   "INVALID_IMAGE_RESOLUTION; scale it down in the source.";
        }

        private static string? FindSizeViolation(long? lengthInBytes, ImageLimitOptions options)
        {
            if (lengthInBytes is null || options.MaxFileSizeInMegabytes <= 0)
            {
                return null;
            }

            // The limit is measured in units of 2^20 bytes.
            var limitInBytes = (long)(options.MaxFileSizeInMegabytes * 1024 * 1024);

            if (lengthInBytes.Value <= limitInBytes)
            {
                return null;
            }

            var actual = lengthInBytes.Value / 1024.0 / 1024.0;

            return $"{actual:0.0} MB exceed the permitted {options.MaxFileSizeInMegabytes:0.#} MB. Shopify " +
                   "refuses the image; scale it down in the source.";
        }
    }
}
