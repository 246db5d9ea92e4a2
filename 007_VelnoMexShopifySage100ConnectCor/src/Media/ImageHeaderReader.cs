using System.IO;

namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk.Media
{
    /// <summary>
    /// Reads the pixel size of an image from the first bytes of its stream,
    /// understanding the formats Shopify enforces the 20-megapixel limit for:
    /// PNG, GIF, WebP and JPEG.
    /// </summary>
    /// <remarks>
    /// This must not decode the image. Resolving a 30-megapixel image into
    /// memory to discover it is too large would itself spend the memory the
    /// limit exists to protect.
    /// </remarks>
    public static class ImageHeaderReader
    {
        /// <summary>
        /// How much of an image is normally read before giving up. Sixty-four KB
        /// is ample for every header that precedes an embedded profile and is
        /// bounded no matter how large the image is.
        /// </summary>
        public const int HeaderWindowInBytes = 64 * 1024;

        /// <summary>
        /// Reads at most <see cref="HeaderWindowInBytes"/> from the stream and
        /// decodes the pixel size from it. Any shortfall is tolerated - the
        /// nature of the shortfall decides what the caller does, since Shopify
        /// stops fetching at 20 megabytes regardless of what was requested.
        /// </summary>
        public static async Task<ImageDimensions?> ReadAsync(Stream content, CancellationToken cancellationToken = default)
        {
            var buffer = new byte[HeaderWindowInBytes];
            var read = 0;

            while (read < buffer.Length)
            {
                var received = await content.ReadAsync(buffer.AsMemory(read, buffer.Length - read), cancellationToken);

                if (received == 0)
                {
                    break;
                }

                read += received;
            }

            return Read(buffer.AsSpan(0, read));
        }

        public static ImageDimensions? Read(ReadOnlySpan<byte> header)
            => ReadPng(header)
            ?? ReadGif(header)
            ?? ReadWebp(header)
            ?? ReadJpeg(header);

        /// <summary>
        /// PNG stores the dimensions in the mandatory first chunk, IHDR, as two
        /// four-byte big-endian integers. It must be the first chunk, so nothing
        /// is skipped to reach it.
        /// </summary>
        private static ImageDimensions? ReadPng(ReadOnlySpan<byte> header)
        {
            if (header.Length < 24)
            {
                return null;
            }

            ReadOnlySpan<byte> signature = [137, 80, 78, 71, 13, 10, 26, 10];

            if (!header[..8].SequenceEqual(signature))
            {
                return null;
            }

            // Bytes 8-11 are the chunk length, bytes 12-15 the type.
            if (!Matches(header.Slice(12, 4), "IHDR"))
            {
                return null;
            }

            return new ImageDimensions(ReadBigEndian32(header.Slice(16, 4)), ReadBigEndian32(header.Slice(20, 4)));
        }

        /// <summary>
        /// GIF has a fixed six-byte signature followed by the logical screen
        /// width and height as two little-endian 16-bit integers.
        /// </summary>
        private static ImageDimensions? ReadGif(ReadOnlySpan<byte> header)
        {
            if (header.Length < 10 || !Matches(header[..3], "GIF"))
            {
                return null;
            }

            return new ImageDimensions(ReadLittleEndian16(header.Slice(6, 2)), ReadLittleEndian16(header.Slice(8, 2)));
        }

        /// <summary>
        /// WebP wraps its bitstream in a RIFF container. The chunk the image is
        /// coded as determines where its size is written.
        /// </summary>
        private static ImageDimensions? ReadWebp(ReadOnlySpan<byte> header)
        {
            if (header.Length < 30
                || !Matches(header[..4], "RIFF")
                || !Matches(header.Slice(8, 4), "WEBP"))
            {
                return null;
            }

            // A lossy frame stores 14-bit sizes with the top two bits being scale
            // codes, which must be masked off.
            if (Matches(header.Slice(12, 4), "VP8 "))
            {
                var width = ReadLittleEndian16(header.Slice(26, 2)) & 0x3FFF;
                var height = ReadLittleEndian16(header.Slice(28, 2)) & 0x3FFF;

                return new ImageDimensions(width, height);
            }

            if (Matches(header.Slice(12, 4), "VP8L"))
            {
                // A lossless frame packs width - 1 into 14 bits and height - 1
                // into the next 14, both after a one-byte signature.
                var packed = (uint)ReadLittleEndian32(header.Slice(21, 4));

                var width = (int)(packed & 0x3FFF) + 1;
                var height = (int)((packed >> 14) & 0x3FFF) + 1;

                return new ImageDimensions(width, height);
            }

            // WebP supports both lossy and lossless images through an extended header.
            if (Matches(header.Slice(12, 4), "VP8X"))
            {
                var width = ReadLittleEndian24(header.Slice(24, 3)) + 1;
                var height = ReadLittleEndian24(header.Slice(27, 3)) + 1;

                return new ImageDimensions(width, height);
            }

            return null;
        }

        /// <summary>
        /// JPEG has no fixed size field - the frame header must be found by
        /// walking the segments, which is why this is the only format that needs
        /// the full header window rather than the first few bytes.
        /// </summary>
        private static ImageDimensions? ReadJpeg(ReadOnlySpan<byte> header)
        {
            if (header.Length < 4 || header[0] != 0xFF || header[1] != 0xD8)
            {
                return null;
            }

            var offset = 2;

            while (offset + 3 < header.Length)
            {
                if (header[offset] != 0xFF)
                {
                    offset++;
                    continue;
                }

                var marker = header[offset + 1];

                // The placeholder marker and fill bytes carry no length.
                if (marker == 0xFF || marker == 0x01)
                {
                    offset += 2;
                    continue;
                }

                // Standalone markers carry no length and hold no frame.
                if (marker >= 0xD0 && marker <= 0xD9)
                {
                    offset += 2;
                    continue;
                }

                var segmentLength = ReadBigEndian16(header.Slice(offset + 2, 2));

                // A segment must at least contain its own two length bytes.
                if (segmentLength < 2)
                {
                    return null;
                }

                if (IsStartOfFrame(marker))
                {
                    // Precision (1), height (2), width (2) after the two-byte marker.
                    if (offset + 9 >= header.Length)
                    {
                        return null;
                    }

                    var height = ReadBigEndian16(header.Slice(offset + 5, 2));
                    var width = ReadBigEndian16(header.Slice(offset + 7, 2));

                    return new ImageDimensions(width, height);
                }

                // Skip the marker pair (2 bytes) plus the segment, whose length
                // counts its own two bytes but not the marker preceding it.
                offset += 2 + segmentLength;
            }

            return null;
        }

        private static bool IsStartOfFrame(byte marker)
            // DHT, JPG and DAC share the SOF range but do not describe an image.
            => marker is >= 0xC0 and <= 0xCF && marker is not (0xC4 or 0xC8 or 0xCC);

        private static bool Matches(ReadOnlySpan<byte> value, string text)
        {
            if (value.Length != text.Length)
            {
                return false;
            }

            for (var index = 0; index < text.Length; index++)
            {
                if (value[index] != (byte)text[index])
                {
                    return false;
                }
            }

            return true;
        }

        private static int ReadBigEndian32(ReadOnlySpan<byte> value)
            => (value[0] << 24) | (value[1] << 16) | (value[2] << 8) | value[3];

        private static int ReadBigEndian16(ReadOnlySpan<byte> value)
            => (value[0] << 8) | value[1];

        private static int ReadLittleEndian32(ReadOnlySpan<byte> value)
            => value[0] | (value[1] << 8) | (value[2] << 16) | (value[3] << 24);

        private static int ReadLittleEndian24(ReadOnlySpan<byte> value)
            => value[0] | (value[1] << 8) | (value[2] << 16);

        private static int ReadLittleEndian16(ReadOnlySpan<byte> value)
            => value[0] | (value[1] << 8);
    }
}
