/*
 * String dictionary of log metadata; Empty builds a new instance on each read, so additions never
 * leak between callers.
 */
namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging;

public class LoggingMetadata : Dictionary<string, string>
{
    public static LoggingMetadata Single(string key, string value)
    {
        return new LoggingMetadata { { key, value } };
    }

    internal static LoggingMetadata Empty => new();
}
