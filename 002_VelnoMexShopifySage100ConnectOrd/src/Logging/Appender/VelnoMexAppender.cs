/*
 * Writes each event, on Windows only, to the event log under the source in Source, with the entry
 * type taken from the event's level.
 */
using System.Runtime.InteropServices;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging.Model;
using System.Diagnostics;
using log4net.Appender;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging.Appender
{
    public class VelnoMexAppender : AdditionalMetadataAppender, IEventLogAppender
    {
        internal const string AppenderName = "VelnoMexAppender";
        internal const string Source = "SOLVIZO";

        public override string Name
        {
            get => AppenderName;
            // Assignments are ignored, so the name always reads AppenderName.
            set { }
        }

        protected override void WriteLog(LoggingModel loggingModel, log4net.Core.LoggingEvent loggingEvent)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return;
            }

            var type = LogLevelHelper.ToEventLogEntryType(loggingEvent.Level);
            // Levels with no entry type mapping are not written.
            if (type != null)
            {
                EventLog.WriteEntry(Source, GenerateEventLogMessage(loggingModel, loggingEvent), type.Value);
            }
        }

        private static string GenerateEventLogMessage(LoggingModel loggingModel, log4net.Core.LoggingEvent loggingEvent)
        {
            var message = "";
            // Each EventLogHelper step receives the text built so far and returns it extended, in
            // the order headers, metadata, message, exception details.
            message = EventLogHelper.AppendHeaders(message, loggingModel);
            message = EventLogHelper.AppendMetadata(message, loggingModel);
            message = EventLogHelper.AppendMessage(message, loggingModel);
            message = EventLogHelper.AppendExceptionDetails(message, loggingModel);

            // Anything past 31839 characters, the event log entry limit, is cut off.
            if (message.Length > 31839)
            {
                message = message[..31839];
            }

            return message;
        }
    }
}
