/*
 * Writes events to the ERP event log for the current Mandant. For warnings and errors it also
 * hands the same text to OrderErrorScope.Capture, so an order run can report it. Every call opens
 * its own OfficeLineClientContext for the JobScheduler module and disposes it before returning, so
 * no context is shared between calls.
 */
using System;
using Sagede.ApplicationServer.OfficeLine;
using logicbase.OfficeLine.Common;
using VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Order;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core
{
    public static class Logger
    {
        #region Events

        /// <summary>
        /// Info and Debug only reach the event log and are never passed to OrderErrorScope, so they
        /// never appear in an order's collected details.
        /// </summary>
        public static void Info(string source, string reference, string description)
        {
            using (OfficeLineClientContext ctx = new OfficeLineClientContext(ServiceContext.Current.Mandant, logicbase.Common.Modules.JobScheduler, source))
            {
                ctx.EventLog.LogEvent(source, reference, description);
            }
        }

        public static void Warn(string source, string reference, string description)
        {
            using (OfficeLineClientContext ctx = new OfficeLineClientContext(ServiceContext.Current.Mandant, logicbase.Common.Modules.JobScheduler, source))
            {
                ctx.EventLog.LogHint(source, reference, description);
                // Capture runs after the event-log write and uses the label "Warnung"; Error uses
                // "Fehler", and that label is what tells the two apart in collected details.
                OrderErrorScope.Capture("Warnung", source, reference, description);
            }
        }

        public static void Error(string source, string reference, string description)
        {
            using (OfficeLineClientContext ctx = new OfficeLineClientContext(ServiceContext.Current.Mandant, logicbase.Common.Modules.JobScheduler, source))
            {
                ctx.EventLog.LogError(source, reference, description);
                OrderErrorScope.Capture("Fehler", source, reference, description);
            }
        }

        public static void Error(string source, string reference, string description, Exception exception)
        {
            using (OfficeLineClientContext ctx = new OfficeLineClientContext(ServiceContext.Current.Mandant, logicbase.Common.Modules.JobScheduler, source))
            {
                ctx.EventLog.LogError(source, reference, description, exception);
                // String concatenation calls the exception's ToString, so the captured text
                // carries the exception's type, message and stack trace after the " -- "
                // separator. The event log receives the exception object itself.
                OrderErrorScope.Capture("Fehler", source, reference, description + " -- " + exception);
            }
        }

        public static void Debug(string source, string reference, string description)
        {
            using (OfficeLineClientContext ctx = new OfficeLineClientContext(ServiceContext.Current.Mandant, logicbase.Common.Modules.JobScheduler, source))
            {
                ctx.EventLog.LogDebug(source, reference, description);
            }
        }

        #endregion
    }
}
