using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Configuration;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Data.Configuration;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Contracts
{
    public interface IOfficeLineConfiguration
    {
        /// <summary>
        /// Gets the database connection configuration for a specified connection ID.
        /// </summary>
        /// <param name="id">The identifier of the database connection.</param>
        /// <returns>The <see cref="DatabaseConnectionConfiguration"/> if found; otherwise, <see langword="null"/>.</returns>
        DatabaseConnectionConfiguration? GetDatabaseConnection(string id);

        /// <summary>
        /// Connection configuration of the Data-Service
        /// </summary>
        DatabaseConnectionConfiguration? DefaultConnection { get; }

        /// <summary>
        /// Retrieves a collection of services.
        /// </summary>
        /// <returns>A list of services if found; otherwise, <see langword="null"/>.</returns>
        List<Service>? GetServiceCollection();

        /// <summary>
        /// Gets a service based on its ID.
        /// </summary>
        /// <param name="identifier">The identifier of the service to retrieve.</param>
        /// <returns>The corresponding <see cref="Service" /> object or <see langword="null"/> if the service is not found.</returns>
        Service? GetService(string identifier);

        void RegisterServices(IEnumerable<Service> services);

        /// <summary>
        /// Extensions-Section
        /// </summary>
        Extensions? Extensions { get; }

        /// <summary>
        /// Extended Main-Assembly
        /// </summary>
        MainAssembly? MainAssembly { get; }

        /// <summary>
        /// ServiceTypesSection
        /// </summary>
        ServiceType[]? ServiceTypes { get; }

        /// <summary>
        /// Features-Section
        /// </summary>
        Feature[]? Features { get; }

        /// <summary>
        /// Configurations of the License Service
        /// </summary>
        LicenseService? LicenseService { get; }

        /// <summary>
        /// Retrieves the configuration for an extension based on its system name.
        /// </summary>
        /// <param name="systemName">The system name of the extension.</param>
        /// <returns>The <see cref="Extension"/> if found; otherwise, <see langword="null"/>.</returns>
        Extension? GetExtensionConfigurations(string systemName);

        /// <summary>
        /// Saves the API connection configuration.
        /// </summary>
        void SaveApiConnection();

        /// <summary>
        /// Gets a value indicating whether an API connection is configured.
        /// </summary>
        /// <returns><see langword="true"/> if an API connection is configured; otherwise, <see langword="false"/>.</returns>
        bool HasApiConnection => false; // Default implementation for interface

        /// <summary>
        /// Retrieves the SDataConnection when the shop id matches.
        /// </summary>
        /// <param name="shop">The shop identifier.</param>
        /// <returns>The <see cref="SDataConnection"/> for the specified shop if found; otherwise, <see langword="null"/>.</returns>
        SDataConnection? GetSDataConnection(int shop);

        /// <summary>
        /// Gets the main directory for the service from the assembly location and store to the main directory property
        /// </summary>
        /// <returns>The main directory as a string.</returns>
        string? GetMainDirectory();

        string? HostAddress { get; }

        int ServicePort { get; }
    }
}
