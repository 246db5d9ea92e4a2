/*
 * Binds the Shopify API client settings from configuration, with lower camel-case keys set by
 * ConfigurationKeyName and each shop's URL mapping stored under an integer key.
 */
using Microsoft.Extensions.Configuration;

namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk.Configuration
{
    public class ShopApiClientConfiguration
    {
        [ConfigurationKeyName("debugGraphQl")]
        public bool DebugGraphQl { get; set; }

        /// <summary>
        /// The property has no setter, so the configuration binder fills this initialized
        /// dictionary in place.
        /// </summary>
        [ConfigurationKeyName("mappings")]
        public Dictionary<int, ShopApiUrlMapping> Mappings { get; } = [];
    }

    public class ShopApiUrlMapping
    {
        [ConfigurationKeyName("shopId")]
        public int ShopId { get; init; }

        [ConfigurationKeyName("apiUrl")]
        public required string ApiUrl { get; init; }

        [ConfigurationKeyName("apiSecret")]
        public required string ApiSecret { get; init; }
    }
}
