namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk.Media
{
    /// <summary>
    /// The image size Shopify accepts.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Shopify does not publish these figures anywhere as a configurable
    /// matter, and the 20-megapixel figure below is the one explicitly quoted
    /// for resolution limits. The 20 MB figure is operational rather than
    /// stated anywhere: Shopify stops reading an image at roughly this size
    /// while remembering the full declared size, and reports the oversized
    /// image as INVALID_IMAGE_RESOLUTION - which is also what the megapixel
    /// limit produces, hence two checks behind one error code.
    /// </para>
    /// <para>
    /// Thumbnails follow from the same caps as a consequence, with no limit of
    /// their own: Shopify regenerates them by shrinking the original, so a
    /// thumbnail is only as big and only as pixel-dense as what was uploaded.
    /// </para>
    /// <para>
    /// Both are enforced at upload time, because beyond them the file is not
    /// uploaded at all and the product goes out without it.
    /// </para>
    /// </remarks>
    public class ImageLimitOptions
    {
        public const string SectionName = "ImageLimits";

        /// <summary>
        /// The greatest number of megapixels one image may cover. Zero or less
        /// leaves the resolution unchecked.
        /// </summary>
        public double MaxMegapixels { get; set; } = 20;

        /// <summary>
        /// The greatest size, in megabytes, one image may be. Zero or less
        /// leaves the size unchecked.
        /// </summary>
        public double MaxFileSizeInMegabytes { get; set; } = 20;
    }
}
