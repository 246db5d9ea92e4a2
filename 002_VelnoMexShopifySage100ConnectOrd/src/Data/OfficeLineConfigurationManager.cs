using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Configuration;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Contracts;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Data.Configuration;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging;
using System.Configuration;
using System.Reflection;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Data
{
    /// <summary>
    /// Manages the configuration for the service; provides access to the service settings
    /// and saves the API connection configuration.
    /// </summary>
    public class OfficeLineConfigurationManager(ServiceSettingsSection config) : IOfficeLineConfiguration
    {
        private const string ConfigurationFilename = "service.yaml";

        private readonly ServiceSettingsSection _serviceSettingsSection = config;

        private string? _mainDirectory;

        /// <summary>
        /// Gets the name of the configuration section. By default, "serviceSettings" is used, but this can be overridden
        /// by derived classes.
        /// </summary>
        protected virtual string SectionName => "serviceSettings";

        private readonly Dictionary<string, Service> _additionalServices = [];

        /// <summary>
        /// Gets the main directory for the service by extracting the directory from the assembly location.
        /// </summary>
        public string? MainDirectory
        {
            get
            {
                if (_mainDirectory == null)
                {
                    var mainAssemblyUri = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location;
                    _mainDirectory = Path.GetDirectoryName(mainAssemblyUri);
                }
                return _mainDirectory;
            }
        }

        /// <summary>
        /// Saves the API connection configuration by opening the service configuration file.
        /// </summary>
        public void SaveApiConnection()
        {
            var file = Path.Combine(MainDirectory ?? "", ConfigurationFilename);
            var fileMap = new ConfigurationFileMap(file);
            var configurationSection = ConfigurationManager.OpenMappedMachineConfiguration(fileMap);

            configurationSection.Save(ConfigurationSaveMode.Minimal, true);
        }

        /// <summary>
        /// Retrieves an extension configuration based on its system name.
        /// </summary>
        /// <param name="systemName">The system name of the extension to retrieve.</param>
        /// <returns>The <see cref="Extension"/> object if found; otherwise, <see langword="null"/>.</returns>
        public Extension? GetExtensionConfigurations(string systemName)
        {
            var extensions = _serviceSettingsSection?.ExtensionsConfiguration;
            var extension = extensions?.SingleOrDefault(e => e.SystemName?.Equals(systemName) == true);

            return extension != null ? _serviceSettingsSection?.ExtensionsConfiguration.Single(e => e.SystemName?.Equals(systemName) == true) : null;
        }

        /// <summary>
        /// Connection configuration of the Data-Service
        /// </summary>
        public DatabaseConnectionConfiguration DefaultConnection => _serviceSettingsSection?.DatabaseConnections?[0]!;

        /// <summary>
        /// Extensions-Section
        /// </summary>
        public Extensions? Extensions => _serviceSettingsSection?.Extensions;

        /// <summary>
        /// Extended Main-Assembly
        /// </summary>
        public MainAssembly? MainAssembly => _serviceSettingsSection?.MainAssembly;

        /// <summary>
        /// ServiceTypesSection
        /// </summary>
        public ServiceType[]? ServiceTypes => _serviceSettingsSection?.ServiceTypes;

        /// <summary>
        /// Features-Section
        /// </summary>
        public Feature[]? Features => _serviceSettingsSection?.Features;

        /// <summary>
        /// Configurations of the License Service
        /// </summary>
        public LicenseService LicenseService => _serviceSettingsSection?.LicenseService ?? new LicenseService();

        /// <summary>
        /// Gets a collection of services.
        /// </summary>
        /// <returns>A list of services if the "SERVICE" section is found; otherwise, <see langword="null"/>.</returns>
        public List<Service>? GetServiceCollection()
        {
            Service[]? services = null;

            if (_serviceSettingsSection?.Services != null)
            {
                services = _serviceSettingsSection?.Services;
                if(services == null)
                {
                    Logger.Error(nameof(OfficeLineConfigurationManager), nameof(GetServiceCollection), "No services found");
                }  
            }
            else
            {
                Logger.Error(nameof(OfficeLineConfigurationManager), nameof(GetServiceCollection), "ServiceSettings not found");
            }

            return services?.ToList();
        }

        /// <summary>
        /// Gets a service based on its identifier.
        /// </summary>
        /// <param name="identifier">The identifier of the service to retrieve.</param>
        /// <returns>The <see cref="Service"/> if found; otherwise, <see langword="null"/>.</returns>
        public Service? GetService(string identifier)
        {
            Service? service = null;

            if (_serviceSettingsSection?.Services != null && _serviceSettingsSection.Services.Any())
            {
                service = _serviceSettingsSection.Services.SingleOrDefault(s => s.Id?.Equals(identifier) == true);

                if (service == null && !_additionalServices.TryGetValue(identifier, out service))
                {
                    Logger.Error(nameof(OfficeLineConfigurationManager), nameof(GetService), "Service with identifier \"" + identifier + "\" not found");
                }
            }
            else if (!_additionalServices.TryGetValue(identifier, out service))
            {
                Logger.Error(nameof(OfficeLineConfigurationManager), nameof(GetService), "Services not configured");
            }

            return service;
        }

        public void RegisterServices(IEnumerable<Service> services)
        {
            foreach (Service service in services)
            {
                if (!_additionalServices.TryAdd(service.Id ?? "", service))
                {
                    Logger.Warn(nameof(OfficeLineConfigurationManager), nameof(RegisterServices), $"Service with id \"{service.Id}\" already exists");
                }
            }
        }

        /// <summary>
        /// Gets the SData connection settings for a specified shop.
        /// </summary>
        /// <param name="shop">The identifier of the shop.</param>
        /// <returns>The <see cref="SDataConnection"/> for the specified shop if found; otherwise, <see langword="null"/>.</returns>
        public SDataConnection? GetSDataConnection(int shop)
        {
            SDataConnection? sdataConnection = null;

            if (_serviceSettingsSection?.SDataConnections != null)
            {
                sdataConnection = _serviceSettingsSection.SDataConnections.SingleOrDefault(service => service.ShopId == shop);

                if (sdataConnection == null)
                {
                    Logger.Error(nameof(OfficeLineConfigurationManager), nameof(GetSDataConnection), $"SDataConnection(previously OrderService) for Shop \"{shop}\" not configured");
                }
            }
            else
            {
                Logger.Error(nameof(OfficeLineConfigurationManager), nameof(GetSDataConnection), "SDataConnections(previously OrderServices) not configured");
            }

            return sdataConnection;
        }

        /// <summary>
        /// Gets the main directory for the service by extracting the directory from the assembly location.
        /// </summary>
        /// <returns>The main directory as a string.</returns>
        public string? GetMainDirectory()
        {
            return MainDirectory;
        }

        public string? HostAddress => _serviceSettingsSection?.HostAddress;

        public int ServicePort => _serviceSettingsSection?.ServicePort ?? 0;

        public DatabaseConnectionConfiguration? GetDatabaseConnection(string id)
        {
            DatabaseConnectionConfiguration? databaseConnectionConfiguration = null;

            if (_serviceSettingsSection?.DatabaseConnections != null)
            {
                databaseConnectionConfiguration = int.TryParse(id, out var index) ? _serviceSettingsSection.DatabaseConnections?.ElementAtOrDefault(index) : null;

                if (databaseConnectionConfiguration == null)
                {
                    Logger.Error(GetType().Name, nameof(GetDatabaseConnection), $"DatabaseConnection with id \"{id}\" not found");
                }
            }
            else
            {
                Logger.Error(GetType().Name, nameof(GetDatabaseConnection), "DatabaseConnections not configured");
            }

            return databaseConnectionConfiguration;
        }
    }
}
