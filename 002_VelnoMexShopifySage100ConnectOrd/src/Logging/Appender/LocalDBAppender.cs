/*
 * Stores each event's LoggingModel through IDBLogger, with the severity mapped from the log4net
 * level.
 */
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging.Model;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging.Appender
{
    internal class LocalDBAppender : AdditionalMetadataAppender
    {
        internal const string AppenderName = "LocalDBAppender";
        private readonly IDBLogger _dbLogger;

        internal LocalDBAppender(IDBLogger dbLogger)
        {
            _dbLogger = dbLogger;
        }

        public override string Name
        {
            get => AppenderName;
            // Setting Name has no effect; it always reads AppenderName.
            set { }
        }

        protected override void WriteLog(LoggingModel model, log4net.Core.LoggingEvent loggingEvent)
        {
            // Levels missing from the severity table, such as Trace, arrive as LogSeverity.None.
            _dbLogger.WriteLog(model, loggingEvent.Level.ToSeverity());
        }
    }
}
