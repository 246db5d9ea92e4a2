/*
 * Holds the main assembly name, bound from the "name" configuration key through the private
 * NameIdentifier constant.
 */
using Microsoft.Extensions.Configuration;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Data.Configuration
{
    public class MainAssembly
    {
        /// <summary>
        /// Name of the Main Assembly
        /// </summary>
        [ConfigurationKeyName(NameIdentifier)]
        public string? Name { get; set; }

        private const string NameIdentifier = "name";
    }
}
