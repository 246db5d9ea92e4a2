/*
 * Writes messages to the Office Line event log at four severities: Info, Warn, Error and Debug,
 * opening a new client context for the current service's Mandant on every call and disposing it
 * after the one entry is written.
 */
using logicbase.OfficeLine.Common;
using Sagede.ApplicationServer.OfficeLine;
using System;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.SData.AppServer
{
    public static class Logger
    {
        public static void Info(string source, string reference, string description)
        {
            // The Mandant is read from ServiceContext.Current, so callers need an active service
            // context, and source serves both as the context's name and as the entry's source.
            using (var context = new OfficeLineClientContext(ServiceContext.Current.Mandant, logicbase.Common.Modules.PP, source))
            {
                context.EventLog.LogEvent(source, reference, description);
            }
        }

        /// <summary>
        /// Warnings are written with LogHint, so they show up as hints in the event log.
        /// </summary>
        public static void Warn(string source, string reference, string description)
        {
            using (var context = new OfficeLineClientContext(ServiceContext.Current.Mandant, logicbase.Common.Modules.PP, source))
            {
                context.EventLog.LogHint(source, reference, description);
            }
        }

        public static void Error(string source, string reference, string description)
        {
            using (var context = new OfficeLineClientContext(ServiceContext.Current.Mandant, logicbase.Common.Modules.PP, source))
            {
                context.EventLog.LogError(source, reference, description);
            }
        }

        /// <summary>
        /// This overload also passes the exception to LogError along with the description.
        /// </summary>
        public static void Error(string source, string reference, string description, Exception exception)
        {
            using (var context = new OfficeLineClientContext(ServiceContext.Current.Mandant, logicbase.Common.Modules.PP, source))
            {
                context.EventLog.LogError(source, reference, description, exception);
            }
        }

        public static void Debug(string source, string reference, string description)
        {
            using (var context = new OfficeLineClientContext(ServiceContext.Current.Mandant, logicbase.Common.Modules.PP, source))
            {
                context.EventLog.LogDebug(source, reference, description);
            }
        }
    }
}
