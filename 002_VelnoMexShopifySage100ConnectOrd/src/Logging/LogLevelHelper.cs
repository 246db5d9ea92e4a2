/*
 * Translates log4net levels into the severity used for the database log and the entry type used
 * for the Windows event log, matching on the level's name.
 */
using System.Collections.Generic;
using System.Diagnostics;
using log4net.Core;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging
{
    internal static class LogLevelHelper
    {
        /// <summary>
        /// Critical and Fatal both map to Error, so this severity can't tell the three apart.
        /// </summary>
        private static readonly Dictionary<string, LogSeverity> SeverityMappings = new()
        {
            { Level.Debug.Name, LogSeverity.Debug },
            { Level.Info.Name, LogSeverity.Info },
            { Level.Warn.Name, LogSeverity.Warning },
            { Level.Error.Name, LogSeverity.Error },
            { Level.Critical.Name, LogSeverity.Error },
            { Level.Fatal.Name, LogSeverity.Error }
        };

        /// <summary>
        /// EventLogEntryType has no debug member, so Debug is written as Information.
        /// </summary>
        private static readonly Dictionary<string, EventLogEntryType> EventLogEntryTypeMappings = new()
        {
            { Level.Debug.Name, EventLogEntryType.Information },
            { Level.Info.Name, EventLogEntryType.Information },
            { Level.Warn.Name, EventLogEntryType.Warning },
            { Level.Error.Name, EventLogEntryType.Error },
            { Level.Critical.Name, EventLogEntryType.Error },
            { Level.Fatal.Name, EventLogEntryType.Error }
        };

        internal static LogSeverity ToSeverity(this Level level) =>
            SeverityMappings.GetValueOrDefault(level.Name, LogSeverity.None);

        /// <summary>
        /// Returns null for any unlisted level, such as Trace or a custom one, and VelnoMexAppender
        /// takes null to mean the event is not written.
        /// </summary>
        internal static EventLogEntryType? ToEventLogEntryType(this Level level)
        {
            if (EventLogEntryTypeMappings.TryGetValue(level.Name, out var enumValue))
            {
                return enumValue;
            }

            return null;
        }
    }
}
