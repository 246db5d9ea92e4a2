/*
 * Pixel size of an image, with megapixels as width times height over one million.
 */
namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk.Media;

public sealed record ImageDimensions(int Width, int Height)
{
    /// <summary>
    /// Total megapixels
    /// </summary>
    public double Megapixels => ((double)Width * Height) / 1_000_000.0;
}
