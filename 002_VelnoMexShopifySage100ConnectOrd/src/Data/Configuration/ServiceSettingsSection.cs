/*
 * Holds the whole "serviceSettings" configuration tree, each property bound by the key in its
 * ConfigurationKeyName attribute. OfficeLineConfigurationManager takes an instance through its
 * constructor and answers its configuration lookups from it. Array properties start empty, so a
 * missing list reads as zero entries, except SDataConnections, which stays null when absent and
 * makes GetSDataConnection log "not configured".
 */
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Configuration;
using Microsoft.Extensions.Configuration;
using System.Configuration;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Data.Configuration
{
    public class ServiceSettingsSection : System.Configuration.ConfigurationSection
    {
        public const string ConfigSection = "serviceSettings";

        /// <summary>
        /// Order matters: the first entry is the default connection, and GetDatabaseConnection
        /// reads an id such as "1" as an index, giving the second entry.
        /// </summary>
        [ConfigurationKeyName(DatabaseConnectionsIdentifier)]
        public DatabaseConnectionConfiguration[] DatabaseConnections { get; set; } = [];

        [ConfigurationKeyName(ServiceTypesIdentifier)]
        public ServiceType[] ServiceTypes { get; set; } = [];

        /// <summary>
        /// GetService looks entries up by Id with SingleOrDefault, so two entries sharing an id
        /// make it throw.
        /// </summary>
        [ConfigurationKeyName(ServicesIdentifier)]
        public Service[] Services { get; set; } = [];

        [ConfigurationKeyName(ExtensionsIdentifier)]
        public Extensions? Extensions { get; set; }

        [ConfigurationKeyName(MainAssemblyIdentifier)]
        public MainAssembly? MainAssembly { get; set; }

        [ConfigurationKeyName(FeaturesIdentifier)]
        public Feature[] Features { get; set; } = [];

        [ConfigurationKeyName(LicenseServiceIdentifier)]
        public LicenseService? LicenseService { get; set; }

        [ConfigurationKeyName(ExtensionConfigurationIdentifier)]
        public Extension[] ExtensionsConfiguration { get; set; } = [];

        [ConfigurationKeyName(SDataConnectionsIdentifier)]
        public SDataConnection[]? SDataConnections { get; set; }

        [ConfigurationKeyName(HostAddressIdentifier)]
        public string? HostAddress { get; set; }

        [ConfigurationKeyName(ServicePortIdentifier)]
        public int ServicePort { get; set; }

        private const string DatabaseConnectionsIdentifier = "databaseConnections";
        private const string ServiceTypesIdentifier = "serviceTypes";
        private const string ServicesIdentifier = "services";
        private const string ExtensionsIdentifier = "extensions";
        private const string MainAssemblyIdentifier = "mainAssembly";
        private const string ApiConnectionIdentifier = "apiConnection";
        private const string FeaturesIdentifier = "features";
        private const string LicenseServiceIdentifier = "licenseService";
        private const string ExtensionConfigurationIdentifier = "extensionsConfiguration";
        private const string SDataConnectionsIdentifier = "sDataConnections";
        private const string HostAddressIdentifier = "hostAddress";
        private const string ServicePortIdentifier = "servicePort";
    }
}
