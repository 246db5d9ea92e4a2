using Microsoft.Extensions.Configuration;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Data.Configuration
{
    public class Feature
    {
        /// <summary>
        /// Identifier of the feature
        /// </summary>
        [ConfigurationKeyName(IdIdentifier)]
        public string? Id { get; set; }

        /// <summary>
        /// True in case the feature is enabled
        /// </summary>
        [ConfigurationKeyName(EnabledIdentifier)]
        public bool Enabled { get; set; }

        private const string IdIdentifier = "id";
        private const string EnabledIdentifier = "enabled";
    }
}
