/*
 * Holds the license service address, bound from the "address" configuration key.
 */
using Microsoft.Extensions.Configuration;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Data.Configuration
{
    public class LicenseService
    {
        /// <summary>
        /// License Service address
        /// </summary>
        [ConfigurationKeyName("address")]
        public string? Address { get; set; }
    }
}
