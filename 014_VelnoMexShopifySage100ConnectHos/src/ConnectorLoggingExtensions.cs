/*
 * Sets up connector logging in two steps: AddConnectorLogging runs on the logging builder, and
 * InitializeConnectorLogging runs on the built host. The builder step adds the Galrenor provider
 * and registers ConnectorLoggingMarker, so the host step can tell whether it was called and warn
 * if not. InitializeConnectorLogging needs a built host because it resolves ILoggerFactory and
 * ConnectorLoggingOptions from host services. It passes the factory to Logger, then reconfigures
 * the log4net root through LoggerConfiguration and attaches the event log appender only when that
 * sink is enabled.
 */
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging.Appender;
using log4net.Appender;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace VelnoMex.Shopify.Sage100Connect.Hosting;

public static class ConnectorLoggingExtensions
{
    public static ILoggingBuilder AddConnectorLogging(this ILoggingBuilder builder)
    {
        builder.AddGalrenor();

        // The marker has no state; its presence in the container is the only signal checked in
        // InitializeConnectorLogging.
        builder.Services.AddSingleton<ConnectorLoggingMarker>();

        return builder;
    }

    public static IHost InitializeConnectorLogging(this IHost host)
    {
        var loggerFactory = host.Services.GetRequiredService<ILoggerFactory>();

        Logger.Initialize(loggerFactory);

        var logger = loggerFactory.CreateLogger(typeof(ConnectorLoggingExtensions).FullName!);

        // GetService returns null for an unregistered type, where GetRequiredService would throw,
        // so a missing AddConnectorLogging call only produces a warning.
        var loggingMarkerWasRegistered = host.Services.GetService<ConnectorLoggingMarker>() is not null;
        if (!loggingMarkerWasRegistered)
        {
            logger.LogWarning(
                "[Logging] AddConnectorLogging() was not called on the logging builder - " +
                "the event log sink will not receive any records.");
        }

        var connectorLoggingOptions = host.Services.GetRequiredService<IOptions<ConnectorLoggingOptions>>().Value;

        LoggerConfiguration.Configure(hierarchy =>
        {
            // The root accepts every level, so filtering per sink is done by the
            // LevelFilterAppender built in AttachAppender.
            hierarchy.Root.Level = log4net.Core.Level.All;
            hierarchy.Configured = true;

            if (connectorLoggingOptions.EventLog.Enabled)
            {
                AttachAppender(hierarchy, new VelnoMexAppender(), connectorLoggingOptions.EventLog, logger);
            }
        });

        return host;
    }

    /// <summary>
    /// Haengt einen Sink-Appender an die Root-Hierarchie.
    /// </summary>
    private static void AttachAppender(
        log4net.Repository.Hierarchy.Hierarchy hierarchy,
        IAppender inner,
        ConnectorLoggingSinkOptions sinkOptions,
        Microsoft.Extensions.Logging.ILogger logger)
    {
        var appenderName = inner.Name;

        // Removing an appender with the same name first keeps the root from collecting duplicates
        // if initialization runs more than once.
        if (hierarchy.Root.GetAppender(appenderName) is { } existingAppender)
        {
            hierarchy.Root.RemoveAppender(existingAppender);
        }

        // The inner appender is wrapped first in a level filter with the sink's minimum level and
        // then in the guard, whose failure callback logs through the Microsoft logger under the
        // name captured from the inner appender.
        var guardedAppender = new GuardedAppender(
            new LevelFilterAppender(inner, Logger.LogLevelToLevel(sinkOptions.MinimumLevel)),
            exception => logger.LogWarning(
                exception,
                "[Logging] Sink '{Appender}' failed and stays switched off for this process lifetime.",
                appenderName));

        hierarchy.Root.AddAppender(guardedAppender);
    }
}
