/*
 * Tests ShopifyImageLimits.FindViolation, which returns a message for the first limit an image
 * breaks, or null when none is broken.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Media;

namespace VelnoMex.Shopify.Sage100Connect.Tests.Core;

public class ShopifyImageLimitsTests
{
    const long MiB = 1024 * 1024;

    /// <summary>
    /// 5000 by 4000 is exactly 20 megapixels and the file is exactly 20 MiB, which passes, so both
    /// limits are inclusive; 6000 by 4000 gives 24.0 megapixels; one byte over 20 MiB fails; limits
    /// of 0 turn both checks off.
    /// </summary>
    [Theory]
    [InlineData(5000, 4000, 20 * MiB, 20, 20, null)]
    [InlineData(6000, 4000, 1 * MiB, 20, 20, "24.0 megapixels")]
    [InlineData(100, 100, 20 * MiB + 1, 20, 20, "exceed the permitted 20 MB")]
    [InlineData(6000, 4000, 30 * MiB, 0, 0, null)]
    public void FindsTheFirstViolatedLimit(int width, int height, long length, double maxMegapixels, double maxMegabytes, string? expected)
    {
        var options = new ImageLimitOptions { MaxMegapixels = maxMegapixels, MaxFileSizeInMegabytes = maxMegabytes };

        var violation = ShopifyImageLimits.FindViolation(new ImageDimensions(width, height), length, options);

        if (expected is null)
            Assert.Null(violation);
        else
            Assert.Contains(expected, violation);
    }

    [Fact]
    public void UnknownSizesAreNotChecked()
    {
        // With no known dimensions and no length, even default limits report nothing.
        Assert.Null(ShopifyImageLimits.FindViolation(null, null, new ImageLimitOptions()));
    }
}
