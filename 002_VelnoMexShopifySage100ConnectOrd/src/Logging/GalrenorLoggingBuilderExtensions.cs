/*
 * Registers a new GalrenorLoggerProvider on the logging builder and returns the builder so calls
 * can be chained.
 */
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging;

public static class GalrenorLoggingBuilderExtensions
{
    public static ILoggingBuilder AddGalrenor(this ILoggingBuilder builder)
    {
        builder.AddProvider(new GalrenorLoggerProvider());
        return builder;
    }
}
