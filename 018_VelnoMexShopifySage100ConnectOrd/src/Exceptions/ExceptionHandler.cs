using System;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Exceptions
{
    public static class ExceptionHandler
    {
        /// <summary>Writes the exception to the ERP event log.</summary>
        public static void Error(Exception exception)
        {
            Logger.Error(exception.Source ?? nameof(ExceptionHandler), exception.TargetSite?.Name ?? nameof(Error), exception.Message, exception);
        }
    }
}
