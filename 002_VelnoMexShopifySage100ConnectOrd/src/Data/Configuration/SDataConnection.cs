using Microsoft.Extensions.Configuration;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Data.Configuration
{
    public class SDataConnection
    {
        /// <summary>
        /// ShopId
        /// </summary>
        [ConfigurationKeyName("shopId")]
        public int ShopId { get; set; }

        /// <summary>
        /// Mandant of the Shop
        /// </summary>
        [ConfigurationKeyName("mandant")]
        public short Mandant { get; set; }

        /// <summary>
        /// Username for the Base Address
        /// </summary>
        [ConfigurationKeyName("username")]
        public string? Username { get; set; }

        /// <summary>
        /// Password for the Base Address
        /// </summary>
        [ConfigurationKeyName("password")]
        public string? Password { get; set; }

        /// <summary>
        /// Database of the Shop
        /// </summary>
        [ConfigurationKeyName("database")]
        public string? Database { get; set; }

        /// <summary>
        /// Base-Address of the Shop
        /// </summary>
        [ConfigurationKeyName("baseAddress")]
        public string? BaseAddress { get; set; }

        /// <summary>
        /// If True ignore check of SSL
        /// </summary>
        [ConfigurationKeyName("unsecure")]
        public bool Unsecure { get; set; }
    }
}
