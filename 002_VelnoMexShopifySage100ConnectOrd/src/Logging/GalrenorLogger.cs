/*
 * Adapts Microsoft.Extensions.Logging calls to a log4net logger. Log converts the level and
 * returns early if log4net has that level disabled. Otherwise it uses a LogMessage passed as
 * state, or wraps the formatted text in a new one. A new message carries the source and reference
 * split from the category name. It then builds a log4net LoggingEvent, copies the metadata into
 * the event properties, and hands the event to the inner logger. Scopes go to the injected
 * external scope provider.
 */
using System.Diagnostics.CodeAnalysis;
using log4net.Core;
using log4net.Util;
using Microsoft.Extensions.Logging;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging;

internal class GalrenorLogger : ILogger
{
    private readonly log4net.Core.ILogger _innerLogger;
    private readonly IExternalScopeProvider _externalScopeProvider;
    
    /// <summary>
    /// Computed once in the constructor from the category name; see GetSourceAndReference.
    /// </summary>
    private readonly string _source;
    private readonly string _reference;

    public GalrenorLogger(log4net.Core.ILogger innerLogger, IExternalScopeProvider externalScopeProvider, string categoryName = null)
    {
        _innerLogger = innerLogger;
        _externalScopeProvider = externalScopeProvider;

        (_source, _reference) = GetSourceAndReference(categoryName);
    }
    
    public void Log<TState>(Microsoft.Extensions.Logging.LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
    {
        var level = ConvertLevel(logLevel);

        if (!_innerLogger.IsEnabledFor(level))
        {
            return;
        }
        
        // State that is already a LogMessage, as the static Logger sends, passes through with its
        // own source and metadata. Any other state gets a new message with empty metadata.
        var logMessage = state as LogMessage ?? new LogMessage()
        {
            Source = _source,
            Reference = _reference,
            Message = formatter(state, exception),
            Namespace = "VelnoMex.Redwood.Core.Sdk.Galrenor",
            Metadata = LoggingMetadata.Empty,
        };
        
        var loggingEvent = CreateLoggingEvent(level, exception, logMessage, state is LogMessage);
        _innerLogger.Log(loggingEvent);
    }

    public bool IsEnabled(Microsoft.Extensions.Logging.LogLevel logLevel)
    {
        return _innerLogger.IsEnabledFor(ConvertLevel(logLevel));
    }

    public IDisposable? BeginScope<TState>(TState state) where TState : notnull
    {
        return _externalScopeProvider.Push(state);
    }
    
    private LoggingEvent CreateLoggingEvent(Level level, Exception exception, LogMessage logMessage, bool isStaticLoggerCall)
    {
        // log4net uses this type as the boundary when it looks for the calling frame, so each path
        // names the class its calls come through.
        var loggerType = isStaticLoggerCall ? typeof(Logger) : typeof(LoggerExtensions);
        
        var loggingEvent = new LoggingEvent(loggerType, _innerLogger.Repository, _innerLogger.Name, level, logMessage, exception);

        if (logMessage.Metadata != null)
        {
            // Each metadata pair becomes an event property and overwrites any property already
            // stored under the same key.
            foreach (var (key, value) in logMessage.Metadata)
            {
                loggingEvent.Properties[key] = value;
            }
        }

        return loggingEvent;
    }

    /// <summary>
    /// Splits at the last dot: "Shop.Orders.Sync" gives ("Shop.Orders", "Sync"). A name without a
    /// dot gives (name, null), and null or empty gives (null, null).
    /// </summary>
    private static (string Source, string Reference) GetSourceAndReference(string categoryName)
    {
        if (string.IsNullOrEmpty(categoryName))
        {
            return (null, null);
        }

        var splitIndex = categoryName.LastIndexOf('.');
        return splitIndex == -1 ? (categoryName, null) : (categoryName.Substring(0, splitIndex), categoryName.Substring(splitIndex + 1));
    }
    
    /// <summary>
    /// Maps each level to its log4net counterpart and None to Off; an undefined enum value throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    private static Level ConvertLevel(Microsoft.Extensions.Logging.LogLevel level)
    {
        return level switch
        {
            Microsoft.Extensions.Logging.LogLevel.Trace => Level.Trace,
            Microsoft.Extensions.Logging.LogLevel.Debug => Level.Debug,
            Microsoft.Extensions.Logging.LogLevel.Information => Level.Info,
            Microsoft.Extensions.Logging.LogLevel.Warning => Level.Warn,
            Microsoft.Extensions.Logging.LogLevel.Error => Level.Error,
            Microsoft.Extensions.Logging.LogLevel.Critical => Level.Critical,
            Microsoft.Extensions.Logging.LogLevel.None => Level.Off,
            _ => throw new ArgumentOutOfRangeException(nameof(level), level, null)
        };
    }
}
