using Microsoft.Extensions.Configuration;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Data.Configuration
{
    public class Extension
    {
        /// <summary>
        /// Internal name of the extension
        /// </summary>
        [ConfigurationKeyName(SystemNameIdentifier)]
        public string? SystemName { get; set; }
        /// <summary>
        /// Services that SHOULD be registered on the host
        /// </summary>
        [ConfigurationKeyName(ServicesIdentifier)]
        public Service[]? Services { get; set; }

        private const string SystemNameIdentifier = "systemName";
        private const string ServicesIdentifier = "services";
        private const string ServiceEndpointsIdentifier = "serviceEndpoints";
    }
}
