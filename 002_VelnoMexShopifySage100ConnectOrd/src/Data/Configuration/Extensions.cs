using Microsoft.Extensions.Configuration;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Data.Configuration
{
    public class Extensions
    {
        /// <summary>
        /// Directory of additional DLLs 
        /// </summary>
        [ConfigurationKeyName("directory")]
        public string? Directory { get; set; }

        /// <summary>
        /// Directory of prebuild extensions should be moved prior to startup 
        /// </summary>
        [ConfigurationKeyName("installed")]
        public string? InstalledDirectory { get; set; }
    }
}
