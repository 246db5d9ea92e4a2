/*
 * Captures an image file's last write time and byte length as a value record, so two states
 * compare equal when both match to the second.
 */
namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model.Media;

public sealed record ImageFileState
{
    public DateTime LastWriteAt { get; }
    public long Length { get; }

    public ImageFileState(DateTime lastWriteAt, long length)
    {
 
        // Normalize DateTime to second precision to remove filesystem variability
        LastWriteAt = Normalize(lastWriteAt);
        Length = length;
    }

    /// <summary>
    /// Keeps Kind but drops sub-second ticks, so 12:00:00.4 and 12:00:00.9 become equal.
    /// </summary>
    public static DateTime Normalize(DateTime value)
    {
        // Truncate milliseconds/ticks
        return new DateTime(
            value.Year,
            value.Month,
            value.Day,
            value.Hour,
            value.Minute,
            value.Second,
            value.Kind
        );
    }
}
