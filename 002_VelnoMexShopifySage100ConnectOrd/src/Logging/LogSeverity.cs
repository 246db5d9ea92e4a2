/*
 * Ranks log severity in steps of ten from None (0) to Error (40), as passed to IDBLogger.WriteLog.
 */
using System.ComponentModel;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging
{
    public enum LogSeverity
    {
        [Description("None")]
        None,

        [Description("Debug")]
        Debug = 10,

        [Description("Info")]
        Info = 20,

        [Description("Warning")]
        Warning = 30,

        [Description("Error")]
        Error = 40
    }
}
