using Microsoft.Extensions.Configuration;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Data.Configuration
{
    public class Service
    {
        /// <summary>
        /// Id to identify the Service
        /// </summary>
        [ConfigurationKeyName(IdIdentifier)]
        public string? Id { get; set; }

        /// <summary>
        /// Type of the Service
        /// </summary>
        [ConfigurationKeyName(TypeIdentifier)]
        public ServiceType? ServiceType { get; set; }

        /// <summary>
        /// False Is no Service 
        /// </summary>
        [ConfigurationKeyName(IsActiveIdentifier)]
        public bool IsActive { get; set; }

        /// <summary>
        /// Number of rows in transmitted batches
        /// </summary>
        [ConfigurationKeyName(ChunkSizeIdentifier)]
        public int ChunkSize { get; set; }

        /// <summary>
        /// Optional End-Point for transmitting the items queued by the service
        /// </summary>
        [ConfigurationKeyName(EndpointIdentifier)]
        public string? Endpoint { get; set; }

        /// <summary>
        /// Time to wait between each execution of transmitting the items queued by the service
        /// </summary>
        [ConfigurationKeyName(IntervalIdentifier)]
        public int? Interval { get; set; }

        private const string IdIdentifier = "id";
        private const string TypeIdentifier = "type";
        private const string IsActiveIdentifier = "isActive";
        private const string ChunkSizeIdentifier = "chunkSize";
        private const string EndpointIdentifier = "endpoint";
        private const string IntervalIdentifier = "interval";
    }
}
