/*
 * Tests ImageHeaderReader against minimal hand-built headers for PNG, GIF, three WebP variants and
 * JPEG, and against input with no readable size. Helper methods build the byte arrays: Png writes
 * width and height big-endian after the IHDR tag, and Webp wraps a chunk tag and payload in a
 * RIFF/WEBP header whose size fields are zero. Each case states the pixel size the reader must
 * return.
 */
using System.Text;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Media;

namespace VelnoMex.Shopify.Sage100Connect.Tests.Core;

public class ImageHeaderReaderTests
{
    static byte[] Ascii(string text) => Encoding.ASCII.GetBytes(text);

    static byte[] Join(params byte[][] parts) => parts.SelectMany(part => part).ToArray();

    /// <summary>
    /// Width and height are split into four bytes each, most significant first, by shifting 24, 16,
    /// 8 and 0 bits.
    /// </summary>
    static byte[] Png(int width, int height) => Join(
        [137, 80, 78, 71, 13, 10, 26, 10], [0, 0, 0, 13], Ascii("IHDR"),
        [(byte)(width >> 24), (byte)(width >> 16), (byte)(width >> 8), (byte)width],
        [(byte)(height >> 24), (byte)(height >> 16), (byte)(height >> 8), (byte)height], [8, 6, 0, 0, 0]);

    /// <summary>
    /// The RIFF and chunk size fields stay zero and 16 zero bytes pad the end, so the sizes are
    /// read with these fields left at zero.
    /// </summary>
    static byte[] Webp(string chunk, byte[] payload) =>
        Join(Ascii("RIFF"), [0, 0, 0, 0], Ascii("WEBP"), Ascii(chunk), [0, 0, 0, 0], payload, new byte[16]);

    /// <summary>
    /// Lossless: 1199 takes the low 14 bits and 799 the next 14, and the reader adds 1 to each to
    /// get 1200 by 800.
    /// </summary>
    public static TheoryData<string, byte[], int, int> Headers()
    {
        // Lossless packs width - 1 and height - 1 into 14 bits each.
        uint packed = (1200 - 1) | ((800 - 1) << 14);

        // GIF stores little-endian 16-bit sizes: 0x0280 is 640 and 0x01E0 is 480. Lossy WebP reads
        // 0x4280 and masks the top two bits to get 0x0280, that is 640. Extended WebP stores
        // 24-bit sizes minus one: 0x077F + 1 is 1920 and 0x0437 + 1 is 1080. The JPEG frame lists
        // height 0x0BB8, which is 3000, before width 0x0FA0, which is 4000.
        return new TheoryData<string, byte[], int, int>
        {
            { "png", Png(6000, 4000), 6000, 4000 },
            { "gif", Join(Ascii("GIF89a"), [0x80, 0x02, 0xE0, 0x01], new byte[4]), 640, 480 },
            // The top two bits of a lossy size are a scale code and must be masked off.
            { "webp lossy", Webp("VP8 ", [0, 0, 0, 0x9D, 0x01, 0x2A, 0x80, 0x42, 0xE0, 0x01]), 640, 480 },
            { "webp lossless", Webp("VP8L", [0x2F, (byte)packed, (byte)(packed >> 8), (byte)(packed >> 16), (byte)(packed >> 24)]), 1200, 800 },
            { "webp extended", Webp("VP8X", [0, 0, 0, 0, 0x7F, 0x07, 0, 0x37, 0x04, 0]), 1920, 1080 },
            // APP0 and a DHT segment (in the frame-marker range, but no frame) precede SOF0.
            { "jpeg", Join([0xFF, 0xD8, 0xFF, 0xE0, 0, 16], Ascii("JFIF\0"), new byte[9], [0xFF, 0xC4, 0, 4, 0, 0],
                [0xFF, 0xC0, 0, 17, 8, 0x0B, 0xB8, 0x0F, 0xA0, 3], new byte[16]), 4000, 3000 },
        };
    }

    [Theory]
    [MemberData(nameof(Headers))]
    public async Task ReadsThePixelSizeFromTheHeader(string format, byte[] header, int width, int height)
    {
        // The stream overload is awaited; the other test also uses the synchronous Read on a byte
        // array.
        var dimensions = await ImageHeaderReader.ReadAsync(new MemoryStream(header));

        // The format name is the failure message, so a failing row shows which header broke.
        Assert.True(dimensions == new ImageDimensions(width, height), format);
    }

    [Fact]
    public async Task UnknownContentAndJpegWithoutFrameHaveNoSize()
    {
        // Content with no known image signature yields null rather than an exception.
        Assert.Null(await ImageHeaderReader.ReadAsync(new MemoryStream(Ascii("<html>not an image</html>"))));
        // A JPEG that ends after its APP0 segment, before any frame marker, yields null.
        Assert.Null(ImageHeaderReader.Read([0xFF, 0xD8, 0xFF, 0xE0, 0, 16, 0, 0]));
    }
}
