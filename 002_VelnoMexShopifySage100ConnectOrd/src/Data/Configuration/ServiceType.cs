using Microsoft.Extensions.Configuration;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Data.Configuration
{
    public class ServiceType
    {
        /// <summary>
        /// Class type must implement <see cref="IOfficeLineService"/>
        /// </summary>
        [ConfigurationKeyName(TypeIdentifier)]
        public string? Type { get; set; }

        /// <summary>
        /// Hours to ignore the transmission
        /// </summary>
        [ConfigurationKeyName(IgnoredTimeoutIdentifier)]
        public int? IgnoredTimeout { get; set; }

        private const string TypeIdentifier = "type";
        private const string IgnoredTimeoutIdentifier = "ignoredTimeout";
    }
}
