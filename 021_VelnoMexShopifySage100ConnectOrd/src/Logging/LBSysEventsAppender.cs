/*
 * Writes log4net events as rows in the LBSysEvents SQL table. DoAppend drops events below Level,
 * maps the event level to a numeric type and gathers source, reference, namespace and exception,
 * either from a LogMessage or from the event itself. It then passes them to WriteLog, which runs a
 * parameterized INSERT. The SqlConnection property keeps one connection in _sqlConnection across
 * calls and rebuilds it through CreateConnection whenever it is not open. CreateConnection must be
 * set before the first event reaches WriteLog.
 */
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging;
using log4net.Appender;
using log4net.Core;
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Reflection;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.SData.Logging;

public class LBSysEventsAppender : IAppender
{
    /// <summary>
    /// Stored in the Modul column; the 30-character cut in WriteLog leaves this 7-character value
    /// unchanged.
    /// </summary>
    private const string Module = "Redwood";

    /// <summary>
    /// Shared by every write. Close does not clear it, so a closed connection stays here until the
    /// getter replaces it.
    /// </summary>
    private SqlConnection? _sqlConnection;

    public LBSysEventsAppender()
    {
        // With Level.All the check in DoAppend lets every event through unless configuration
        // raises Level.
        Level = Level.All;
    }

    /// <summary>
    /// The SqlConnection is not open after this. Opened the first time it is used.
    /// </summary>
    public Func<SqlConnection?> CreateConnection { get; set; }

    public required string Name { get; set; }

    public Level Level { get; set; }

    /// <summary>
    /// Make sure to close this once finished using it.
    /// </summary>
    /// <exception cref="Exception">The <see cref="CreateConnection"/> function return null.</exception>
    private SqlConnection SqlConnection
    {
        get
        {
            if (_sqlConnection?.State is ConnectionState.Open)
            {
                return _sqlConnection;
            }

            // A connection that exists but is not open is closed before it is replaced by a new
            // one.
            if (_sqlConnection != null)
            {
                Close();
            }

            // If CreateConnection is unset or returns null, the else branch throws, and the
            // exception leaves DoAppend.
            _sqlConnection = CreateConnection?.Invoke();

            if (_sqlConnection != null)
            {
                // The factory may hand back a connection that is already open, so Open is only
                // called when needed.
                if (_sqlConnection.State != ConnectionState.Open)
                {
                    _sqlConnection.Open();
                }
            }
            else
            {
                throw new Exception("No connection");
            }

            return _sqlConnection;
        }
    }

    private void WriteLog(
        int type,
        string source,
        string? reference,
        string message,
        string? callingNamespace,
        Exception? exception,
        DateTime timestamp)
    {
        var command = SqlConnection.CreateCommand();

        command.CommandType = CommandType.Text;

        command.CommandText = "INSERT INTO LBSysEvents(Mandant, Type, Time, Modul, Source, Reference, Description, StackTrace, ExceptionMessage, Namespace) VALUES(@Mandant, @Type, @Time, @Modul, @Source, @Reference, @Description, @StackTrace, @ExceptionMessage, @Namespace)";

        command.Parameters.AddWithValue("@Mandant", 1);

        command.Parameters.AddWithValue("@Type", type);

        command.Parameters.AddWithValue("@Time", timestamp);

        command.Parameters.AddWithValue("@Modul", Module[..Math.Min(30, Module.Length)]);

        // Source is cut to its first 30 characters, so a 45-character source keeps characters 0 to
        // 29.
        command.Parameters.AddWithValue("@Source", source[..Math.Min(30, source.Length)]);

        command.Parameters.AddWithValue("@Reference", reference?[..Math.Min(30, reference.Length)]);

        command.Parameters.AddWithValue("@Description", message);

        if (exception == null)
        {
            // This needs to be DBNull
            command.Parameters.AddWithValue("@ExceptionMessage", DBNull.Value);
        }
        else
        {
            command.Parameters.AddWithValue("@ExceptionMessage", GetRecursiveExceptionMessages(exception));
        }

        if (string.IsNullOrEmpty(exception?.StackTrace))
        {
            // This needs to be DBNull
            command.Parameters.AddWithValue("@StackTrace", DBNull.Value);
        }
        else
        {
            command.Parameters.AddWithValue("@StackTrace", exception.StackTrace);
        }

        // The namespace is cut to 800 characters, a larger limit than the 30 used for the other
        // text columns.
        command.Parameters.AddWithValue("@Namespace", callingNamespace?[..Math.Min(800, callingNamespace.Length)]);

        // Attempt to write the log a few times.
        for (var i = 0; i < 10; i++)
        {
            // The connection is fetched again on each attempt, so a failed attempt that left it
            // closed gets a reopened one. This line sits outside the try, so its exceptions are
            // not retried.
            command.Connection = SqlConnection;
            try
            {
                // After ten failed attempts the row is dropped without any error.
                command.ExecuteNonQuery();
            }
            catch
            {
                continue;
            }

            break;
        }
    }

    /// <summary>
    /// Messages are joined with Environment.NewLine, outermost first. An outer "A" wrapping an
    /// inner "B" gives "A", a newline, then "B".
    /// </summary>
    private static string GetRecursiveExceptionMessages(Exception exception)
    {
        if (exception.InnerException == null)
        {
            return exception.Message;
        }

        return exception.Message + Environment.NewLine + GetRecursiveExceptionMessages(exception.InnerException);
    }

    public void Close()
    {
        // If already closed or never opened.
        if (_sqlConnection == null)
        {
            return;
        }

        // Ideally this should never fail unless the server is already shutting down and the connection has been
        // terminated by the caller. So suppress exceptions.
        try
        {
            _sqlConnection.Close();
        }
        catch
        {
        }
    }

    public void DoAppend(LoggingEvent loggingEvent)
    {
        if (loggingEvent.Level < Level)
        {
            return;
        }

        // Error and Fatal map to 1 and Debug to 2. Every other level, such as Info or Warn, stays
        // 0.
        var logType = 0;

        if (loggingEvent.Level == Level.Error || loggingEvent.Level == Level.Fatal)
        {
            logType = 1;
        }
        else if (loggingEvent.Level == Level.Debug)
        {
            logType = 2;
        }

        if (loggingEvent.MessageObject is not LogMessage messageObject)
        {
            // For messages that are not a LogMessage, the namespace comes from the method that
            // threw. The reference is "Exception" only when an exception is present, and the time
            // is DateTime.Now instead of the event's TimeStamp.
            var exception = loggingEvent.ExceptionObject;
            var callingNamespace = exception?.TargetSite?.DeclaringType?.Namespace;
            var reference = exception != null ? "Exception" : null;
            var message = (loggingEvent.MessageObject ?? string.Empty).ToString()!;
            WriteLog(logType, "Unknown", reference, message, callingNamespace, exception, DateTime.Now);
        }
        else
        {
            WriteLog(logType, messageObject.Source ?? "Unknown", messageObject.Reference, messageObject.Message, messageObject.Namespace, messageObject.Exception, loggingEvent.TimeStamp);
        }
    }
}
