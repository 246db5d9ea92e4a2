/*
 * Base log4net appender that turns each LoggingEvent into a LoggingModel with message, shop and
 * service ids and string metadata, then hands it to a subclass's WriteLog. Metadata comes, in
 * order, from event properties, the exception chain, a timestamp and the producers merged in by
 * AddMetadata; because the first value for a key wins, earlier sources take precedence. Failures
 * while building or writing go to the Windows event log and standard error instead of being
 * thrown.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging.Model;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging.Model.Metadata;
using System.Diagnostics;
using System.Globalization;
using log4net.Appender;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging.Appender
{
    public abstract class AdditionalMetadataAppender : IAppender
    {
        private const string ExceptionMessage = "An exception occurred on SOLVIZO logging";
        private readonly AdditionalMetadataModel _additionalMetadata = new();

        /// <summary>
        /// Per-thread nesting depth of the write; being ThreadStatic, one thread's write never
        /// blocks another's.
        /// </summary>
        [ThreadStatic] private static int _recursionCount;

        public abstract string Name { get; set; }

        protected AdditionalMetadataAppender()
        {
        }

        internal void AddMetadata(AdditionalMetadataModel model)
        {
            _additionalMetadata.Merge(model);
        }

        /// <summary>
        ///     Close is called when the appender is detached from the logger as well as when the last reference to this appender
        ///     instance is released after a configuration reset.
        /// </summary>
        public void Close()
        {
        }

        /// <summary>
        ///     DoAppend should not throw an exception under any circumstances. If it throws an exception, that will cause our
        ///     whole application to fail, despite the fact only logging failed.
        /// </summary>
        public void DoAppend(log4net.Core.LoggingEvent loggingEvent)
        {
            LoggingModel model = null;

            // If WriteLog itself logs through log4net on this thread, the nested event is dropped
            // here instead of recursing.
            if (_recursionCount > 0) return;

            // Create the model
            // This can fail if there is something wrong with the message, the metadata could not be retrieved, etc.
            try
            {
                // The inner catch reports a build failure and the outer one swallows a failure of
                // that reporting; model then stays null and WriteLog still runs with it.
                try
                {
                    model = CreateModel(loggingEvent);
                }
                catch (Exception ex)
                {
                    LogLoggingException(ex);
                }
            }
            catch (Exception)
            {
            }

            try
            {
                // Raised before WriteLog and lowered in finally, so the counter returns to zero
                // even when the write throws.
                Interlocked.Increment(ref _recursionCount);
                ExecuteAppend(model, loggingEvent);
            }
            catch (Exception ex)
            {
                try
                {
                    LogLoggingException(ex);
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                Interlocked.Decrement(ref _recursionCount);
            }
        }

        protected abstract void WriteLog(LoggingModel model, log4net.Core.LoggingEvent loggingEvent);

        private void ExecuteAppend(LoggingModel loggingModel, log4net.Core.LoggingEvent loggingEvent)
        {
            WriteLog(loggingModel, loggingEvent);
        }

        private static void LogLoggingException(Exception e)
        {
            var detailedMessage = EventLogHelper.AppendExceptionDetails(ExceptionMessage, e);

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                EventLog.WriteEntry("SOLVIZO", detailedMessage, EventLogEntryType.Error);
            }

            Console.Error.WriteLine(detailedMessage);
        }

        private LoggingModel CreateModel(log4net.Core.LoggingEvent loggingEvent)
        {
            var loggerProperties = loggingEvent.GetProperties();
            // Source Sync, Reference Run and Message text yield Source "Sync.Run" and Message
            // "[Sync.Run] text"; any other message object leaves Source null and uses the rendered
            // text.
            var model = loggingEvent.MessageObject is not LogMessage logMessage
                ? new LoggingModel
                {
                    Message = loggingEvent.RenderedMessage
                }
                : new LoggingModel
                {
                    Source = $"{logMessage.Source}.{logMessage.Reference}",
                    Message = $"[{logMessage.Source}.{logMessage.Reference}] {logMessage.Message}",
                };

            // "42" gives ShopId 42; a null value, non-numeric text or "70000", beyond short's
            // range, gives null.
            model.ShopId = short.TryParse(loggerProperties["ShopId"]?.ToString(), out var shopId) ? shopId : null;
            model.ServiceId = Guid.TryParse(loggerProperties["ServiceId"]?.ToString(), out var serviceId) ? serviceId : null;

            foreach (var property in loggerProperties)
            {
                // Only IConvertible values such as strings, numbers and dates become metadata,
                // formatted with the invariant culture so 1.5 reads "1.5" on any locale; other
                // objects are skipped.
                if (property.Value is not IConvertible convertible)
                {
                    continue;
                }

                model.AddMetadata(property.Key, convertible.ToString(CultureInfo.InvariantCulture));
            }

            // Runs after the event properties, so a property named Timestamp or Exception~1 keeps
            // its value and the later entry is refused.
            FillMetadata(model, loggingEvent);

            return model;
        }

        private void FillMetadata(LoggingModel loggingModel, log4net.Core.LoggingEvent loggingEvent)
        {
            FillCoreMetadata(loggingModel, loggingEvent);
            FillAdditionalMetadata(loggingModel, loggingEvent);
        }

        private void FillCoreMetadata(LoggingModel loggingModel, log4net.Core.LoggingEvent loggingEvent)
        {
            FillExceptionMetadata(loggingModel, loggingEvent);
            FillTimestampMetadata(loggingModel);
        }

        private void FillAdditionalMetadata(LoggingModel loggingModel, log4net.Core.LoggingEvent loggingEvent)
        {
            foreach (var metadata in _additionalMetadata.Data)
            {
                // Each producer runs for every event; an exception from one aborts CreateModel and
                // is reported.
                loggingModel.AddMetadata(metadata.Key, metadata.Value.Invoke(loggingEvent));
            }
        }

        private void FillExceptionMetadata(LoggingModel loggingModel, log4net.Core.LoggingEvent loggingEvent)
        {
            var exception = loggingEvent.ExceptionObject;
            // Keys count from the outer exception: one wrapping another gives Exception~1 for the
            // outer and Exception~2 for the inner, each as message plus stack trace.
            short exceptionCount = 1;
            while (exception is not null)
            {
                loggingModel.AddMetadata($"Exception~{exceptionCount}", exception.Message + Environment.NewLine + exception.StackTrace);

                exception = exception.InnerException;
                exceptionCount++;
            }
        }

        private void FillTimestampMetadata(LoggingModel loggingModel)
        {
            // Local time with milliseconds, taken when the model is built, not when the event was
            // raised.
            loggingModel.AddMetadata("Timestamp", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff"));
        }
    }
}
