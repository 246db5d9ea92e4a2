/*
 * Log entry assembled per event by the appenders: message, source, optional shop and service ids,
 * and string metadata.
 */
using System;
using System.Collections.Generic;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging.Model
{
    public class LoggingModel
    {
        public LoggingModel()
        {
            Metadata = new Metadata.MetadataValuesModel();
        }

        public string Source { get; set; }
        public string Message { get; set; }
        public short? ShopId { get; set; }    
        public Guid? ServiceId { get; set; } 
       
        public Metadata.MetadataValuesModel Metadata { get; set; }

        /// <summary>
        /// Goes through MetadataValuesModel, so empty values are dropped and a repeated key keeps
        /// its first value.
        /// </summary>
        public void AddMetadata(string key, string value)
        {
            Metadata.AddEntry(key, value);
        }

        public string GetMetadataValue(string key)
        {
            // Null when the key was never added or its value was empty.
            return Metadata.Data.GetValueOrDefault(key);
        }
    }

}
