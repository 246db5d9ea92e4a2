/*
 * Holds metadata producers, functions from a log4net event to a string that an appender calls for
 * each event; Merge copies entries in, and keys already present keep their existing function.
 */
using System;
using log4net.Core;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging.Model.Metadata
{
    internal class AdditionalMetadataModel : LoggingMetadataModel<Func<LoggingEvent, string>>
    {
        internal void Merge(AdditionalMetadataModel added)
        {
            foreach (var addedData in added.Data)
            {
                AddEntry(addedData.Key, addedData.Value);
            }
        }
    }
}
