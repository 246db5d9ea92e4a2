/*
 * Static logging front end. The level-named methods and Write all go through WriteLog, which uses
 * "source.reference" as the category and logs a LogMessage carrying the metadata and exception.
 * After Initialize supplies a factory, messages travel through Microsoft.Extensions.Logging. When
 * GalrenorLoggerProvider is registered, it forwards the LogMessage to log4net unchanged. Before
 * Initialize, WriteLogOld builds the log4net event itself, on a lazily created logger set up with
 * the default appender. Fatal logs as Critical. The remaining members convert between numeric,
 * Microsoft and log4net levels and replace root appenders.
 */
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Consts;
using Microsoft.Extensions.Logging;
using Level = log4net.Core.Level;
using LogLevel = Microsoft.Extensions.Logging.LogLevel;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging;

public static class Logger
{
    /// <summary>
    /// Null until Initialize runs; whether it is set decides between the factory path and the
    /// obsolete direct log4net path.
    /// </summary>
    private static ILoggerFactory _loggerFactory;
    private const string DisableApiLog = nameof(DisableApiLog);

    public static void Initialize(ILoggerFactory loggerFactory)
    {
        // Passing null still switches to the factory path, but with a LoggerFactory that has no
        // providers, so nothing is written.
        _loggerFactory = loggerFactory ?? new LoggerFactory();
    }

    public static bool IsEnabled(string source, string reference, LogLevel level)
    {
        // Before Initialize this returns false and does not consult the log4net path that WriteLog
        // uses in that state.
        if (_loggerFactory == null)
        {
            return false;
        }

        var logger = _loggerFactory.CreateLogger($"{source}.{reference}");
        return logger.IsEnabled(level);
    }

    private static bool IsApiLogDisabled()
    {
        return File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DisableApiLog));
    }

    public static void Critical(string source, string reference, string message, Exception? exception = null)
    {
        Critical(source, reference, message, LoggingMetadata.Empty, exception);
    }

    public static void Critical(string source, string reference, string message, LoggingMetadata? metadata, Exception? exception = null)
    {
        WriteLog(LogLevel.Critical, source, reference, message, metadata, exception);
    }

    public static void Debug(string source, string reference, string message, Exception? exception = null)
    {
        Debug(source, reference, message, LoggingMetadata.Empty, exception);
    }

    public static void Debug(string source, string reference, string message, LoggingMetadata? metadata, Exception? exception = null)
    {
        WriteLog(LogLevel.Debug, source, reference, message, metadata, exception);
    }

    public static void Error(string source, string reference, string message, Exception? exception = null)
    {
        Error(source, reference, message, LoggingMetadata.Empty, exception);
    }

    public static void Error(string source, string reference, string message, LoggingMetadata? metadata, Exception? exception = null)
    {
        WriteLog(LogLevel.Error, source, reference, message, metadata, exception);
    }

    public static void Fatal(string source, string reference, string message, Exception? exception = null)
    {
        Fatal(source, reference, message, LoggingMetadata.Empty, exception);
    }

    /// <summary>
    /// Fatal has no separate level on this path and logs as Critical.
    /// </summary>
    public static void Fatal(string source, string reference, string message, LoggingMetadata? metadata, Exception? exception = null)
    {
        WriteLog(LogLevel.Critical, source, reference, message, metadata, exception);
    }


    public static void Info(string source, string reference, string message, Exception? exception = null)
    {
        Info(source, reference, message, LoggingMetadata.Empty, exception);
    }

    public static void Info(string source, string reference, string message, LoggingMetadata? metadata, Exception? exception = null)
    {
        WriteLog(LogLevel.Information, source, reference, message, metadata, exception);
    }

    public static void Warn(string source, string reference, string message, Exception? exception = null)
    {
        Warn(source, reference, message, LoggingMetadata.Empty, exception);
    }

    public static void Warn(string source, string reference, string message, LoggingMetadata? metadata, Exception? exception = null)
    {
        WriteLog(LogLevel.Warning, source, reference, message, metadata, exception);
    }

    public static void Write(NotificationType notificationType, string source, string reference, string message, Exception? exception = null)
    {
        Write(notificationType, source, reference, message, LoggingMetadata.Empty, exception);
    }

    public static void Write(NotificationType notificationType, string source, string reference, string message, LoggingMetadata? metadata, Exception? exception = null)
    {
        WriteLog(FromNotificationType(notificationType), source, reference, message, metadata, exception);
    }

    private static void WriteLog(LogLevel level, string source, string reference, string message, LoggingMetadata metadata, Exception exception)
    {
        if (_loggerFactory == null)
        {
            WriteLogOld(level, source, reference, message, metadata, exception);
            return;
        }

        // The category joins source and reference with a dot: "Orders" and "Sync" give
        // "Orders.Sync", which GalrenorLogger splits back at the last dot.
        var logger = _loggerFactory.CreateLogger($"{source}.{reference}");

        // Checked before the message is built, so a disabled level allocates nothing.
        if (!logger.IsEnabled(level))
        {
            return;
        }

        var logMessage = new LogMessage
        {
            Source = source,
            Reference = reference,
            Message = message,
            Exception = exception,
            Namespace = "VelnoMex.Redwood.Core.Sdk.Galrenor",
            Metadata = metadata,
        };
        
        // The LogMessage is passed as state so GalrenorLogger keeps its metadata. The formatter
        // gives the message text, or "" for null, to providers that format state themselves.
        logger.Log(level, new EventId(), logMessage, exception, (m, _) => m.Message ?? "");
    }

    /// <summary>
    /// Cached by the Log getter after the first Init call.
    /// </summary>
    [Obsolete]
    private static log4net.ILog _logInstance;

    [Obsolete]
    public static log4net.ILog Log
    {
        get
        {
            if (_logInstance == null)
            {
                Init();
            }

            return _logInstance;
        }
    }

    [Obsolete]
    private static void Init()
    {
        _logInstance = log4net.LogManager.GetLogger(typeof(Logger));
        Config();
    }

    [Obsolete]
    private static void Config()
    {
        var appender = new Appender.VelnoMexAppender();

        Config(appender);
    }

    /// <summary>
    /// Configures log4net with the given appender and first removes any root appender with the same
    /// name. If Log was never created, it first sets up the logger with the default appender by
    /// calling itself. In that inner call _logInstance is already set, so the recursion stops after
    /// one level.
    /// </summary>
    [Obsolete]
    public static void Config(log4net.Appender.IAppender appender)
    {
        if (_logInstance == null)
        {
            _logInstance = log4net.LogManager.GetLogger(typeof(Logger));
            var appenderDelause = new Appender.VelnoMexAppender();
            Config(appenderDelause);
        }

        // Appenders are matched by name, so passing one whose name is already on the root replaces
        // it instead of duplicating output.
        var log = ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Root;
        var loggerAppender = log.GetAppender(appender.Name);
        if (loggerAppender != null)
        {
            log.RemoveAppender(loggerAppender);
        }

        log4net.Config.BasicConfigurator.Configure(appender);
    }

    [Obsolete]
    private static void WriteLogOld(LogLevel level, string source, string reference, string message, LoggingMetadata metadata, Exception? exception)
    {
        if (Log != null)
        {
            var logMessage = new LogMessage
            {
                Source = source,
                Reference = reference,
                Message = message,
                Exception = exception,
                Namespace = GetCurrentNamespace(),
                Metadata = metadata,
            };

            // On this path the event is built directly, and the Namespace is taken from the call
            // stack instead of a fixed value.
            var loggingEvent = new log4net.Core.LoggingEvent(typeof(LogMessage), Log.Logger.Repository, Log.Logger.Name, LogLevelToLevel(level), logMessage, exception);

            // A null metadata argument is treated as empty.
            foreach (var meta in metadata ?? LoggingMetadata.Empty)
            {
                loggingEvent.Properties[meta.Key] = meta.Value;
            }

            Log.Logger.Log(loggingEvent);
        }
    }

    [Obsolete]
    private static string GetCurrentNamespace()
    {
        // Skips this method's own frame, then takes the first frame whose declaring type is not
        // Logger; if there is none, the result is "Unknown".
        var declaringType = new System.Diagnostics.StackTrace(1).GetFrames()
            .Select(f => f.GetMethod()?.DeclaringType)
            .FirstOrDefault(t => t != null && t != typeof(Logger));
        return declaringType == null ? "Unknown" : declaringType.Namespace;
    }

    private static LogLevel FromNotificationType(NotificationType notificationType)
    {
        // Error, SevereError and SystemFailure become Error, Warning stays Warning, and every
        // other type logs as Information.
        return notificationType switch
        {
            NotificationType.Error or NotificationType.SevereError or NotificationType.SystemFailure => LogLevel.Error,
            NotificationType.Warning => LogLevel.Warning,
            _ => LogLevel.Information
        };
    }


    [Obsolete]
    public static Level FromInt(int level)
    {
        return level switch
        {
            int.MinValue => Level.All,
            10000 => Level.Verbose,
            20000 => Level.Trace,
            30000 => Level.Debug,
            40000 => Level.Info,
            50000 => Level.Notice,
            60000 => Level.Warn,
            70000 => Level.Error,
            80000 => Level.Severe,
            90000 => Level.Critical,
            100000 => Level.Alert,
            110000 => Level.Fatal,
            120000 => Level.Emergency,
            int.MaxValue => Level.Off,
            _ => Level.Fatal
        };
    }

    [Obsolete]
    public static Level LogLevelToLevel(LogLevel level)
    {
        return level switch
        {
            LogLevel.Critical => Level.Critical,
            LogLevel.Error => Level.Error,
            LogLevel.Warning => Level.Warn,
            LogLevel.Information => Level.Info,
            LogLevel.Debug => Level.Debug,
            LogLevel.Trace => Level.Trace,
            _ => Level.Fatal
        };
    }
}
