using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging.Model;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging
{
    public interface IDBLogger
    {
        /// <summary>
        /// Write the log model to the logging database of the service.
        /// </summary>
        /// <param name="loggingModel"></param>
        /// <param name="severity"></param>
        void WriteLog(LoggingModel loggingModel, LogSeverity severity);
    }
}
