/*
 * Structured message object; when it is the log4net message, AdditionalMetadataAppender builds the
 * source as Source.Reference and prefixes the text with it.
 */
using System;
using log4net;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging
{
    public class LogMessage
    {
        public string Source { get; set; }
        public string Reference { get; set; }
        public string Message { get; set; }
        public string Namespace { get; set; }
        public LoggingMetadata Metadata { get; set; } = LoggingMetadata.Empty;
        public Exception Exception { get; set; }
    }
}
