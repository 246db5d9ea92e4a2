/*
 * Registers all connector services on the container: module services, configuration bindings,
 * extensions, the extension startup reporter and the supervisor. Configuration sections are bound
 * through the options system. Several options are also registered as plain singletons, so
 * consumers such as the supervisor can resolve them without IOptions. The supervisor is a single
 * instance, exposed both as IConnectorSupervisor and as a hosted service, so a restart request
 * reaches the instance the host is running.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Runtime;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Media;
using VelnoMex.Shopify.Sage100Connect.Data.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection;
using VelnoMex.Shopify.Sage100Connect.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Extensibility;
using VelnoMex.Shopify.Sage100Connect.Extensibility.Sdk;
using VelnoMex.Shopify.Sage100Connect.Model.ObjectCreation;
using VelnoMex.Shopify.Sage100Connect.Model.Provider;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Contracts;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Data;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Data.Configuration;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging;
using VelnoMex.Shopify.Sage100Connect.OrderService.Processing;
using VelnoMex.Shopify.Sage100Connect.OrderService.SData;
using VelnoMex.Shopify.Sage100Connect.Processing.Models;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Release;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Scheduler;
using VelnoMex.Shopify.Sage100Connect.Processing.Service;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;

namespace VelnoMex.Shopify.Sage100Connect.Hosting;

public static class HostingServiceCollectionExtensions
{
    public static IServiceCollection AddConnectorServices(this IServiceCollection serviceCollection)
    {
        serviceCollection.AddCoreServices();
        serviceCollection.AddConnectorConfiguration();
        serviceCollection.AddModelProvider();
        serviceCollection.AddModelProcessors();
        serviceCollection.AddDataCoreSdkServices();
        serviceCollection.AddDataContextServices();
        serviceCollection.AddSqlChangeDetection();
        serviceCollection.AddProcessingServices();
        serviceCollection.AddDataTransferServices();
        serviceCollection.AddObjectCreationServices();
        serviceCollection.AddShopifyClientServices();
        serviceCollection.AddOrderServiceProcessing();
        serviceCollection.AddSDataClient();
        // Built on first resolve from the ServiceSettingsSection options, which
        // AddConnectorConfiguration binds from the "serviceSettings" section.
        serviceCollection.AddSingleton<IOfficeLineConfiguration>(s =>
            new OfficeLineConfigurationManager(s.GetRequiredService<IOptions<ServiceSettingsSection>>().Value));

        serviceCollection.LoadExtensions(null);
        // The host calls StartAsync on hosted services in registration order, so the extension
        // summary is logged before the supervisor starts.
        serviceCollection.AddHostedService<ExtensionStartupReporter>();
        serviceCollection.AddConnectorSupervisor();

        return serviceCollection;
    }

    private static IServiceCollection AddConnectorSupervisor(this IServiceCollection serviceCollection)
    {
        serviceCollection.Configure<HostOptions>(options =>
        {
            // With Ignore, an exception that escapes a background service's ExecuteAsync does not
            // stop the host; the supervisor also catches pipeline failures itself.
            options.BackgroundServiceExceptionBehavior = BackgroundServiceExceptionBehavior.Ignore;
        });

        // All three registrations return this one singleton;
        // AddHostedService<ConnectorSupervisorService>() alone would create a second instance
        // whose stopping token RestartAsync callers would never see.
        serviceCollection.AddSingleton<ConnectorSupervisorService>();
        serviceCollection.AddSingleton<IConnectorSupervisor>(sp => sp.GetRequiredService<ConnectorSupervisorService>());
        serviceCollection.AddHostedService(sp => sp.GetRequiredService<ConnectorSupervisorService>());

        return serviceCollection;
    }

    private static IServiceCollection AddConnectorConfiguration(this IServiceCollection serviceCollection)
    {
        // Binding runs when the options are first resolved; a missing section leaves the defaults
        // in place.
        serviceCollection.AddOptions<DatabaseConnectionConfiguration>()
            .Configure<IConfiguration>((options, configuration) =>
                configuration.GetSection("databaseConnection").Bind(options));

        serviceCollection.AddOptions<ServiceSettingsSection>()
            .Configure<IConfiguration>((options, configuration) =>
                configuration.GetSection("serviceSettings").Bind(options));

        serviceCollection.AddOptions<SchedulerOptions>()
            .Configure<IConfiguration>((options, configuration) =>
                configuration.GetSection("Schedulers").Bind(options));

        // Exposes the bound value directly, which RunPipelineAsync resolves as SchedulerOptions to
        // check disabled scheduler names.
        serviceCollection.AddSingleton(sp => sp.GetRequiredService<IOptions<SchedulerOptions>>().Value);

        serviceCollection.AddOptions<ArticleReleaseOptions>()
            .Configure<IConfiguration>((options, configuration) =>
                configuration.GetSection("ArticleRelease").Bind(options));

        // Same pattern: ArticleReleaseOptions can be injected without going through IOptions.
        serviceCollection.AddSingleton(sp => sp.GetRequiredService<IOptions<ArticleReleaseOptions>>().Value);

        serviceCollection.AddOptions<ImageLimitOptions>()
            .Configure<IConfiguration>((options, configuration) =>
                configuration.GetSection("ImageLimits").Bind(options));

        // Same pattern for ImageLimitOptions, bound from "ImageLimits".
        serviceCollection.AddSingleton(sp => sp.GetRequiredService<IOptions<ImageLimitOptions>>().Value);

        serviceCollection.AddConnectorLoggingOptions();

        return serviceCollection;
    }

    /// <summary>
    /// Public so a host can register the logging options alone; InitializeConnectorLogging reads
    /// them as IOptions&lt;ConnectorLoggingOptions&gt;.
    /// </summary>
    public static IServiceCollection AddConnectorLoggingOptions(this IServiceCollection serviceCollection)
    {
        serviceCollection.AddOptions<ConnectorLoggingOptions>()
            .Configure<IConfiguration>((options, configuration) =>
                configuration.GetSection("ConnectorLogging").Bind(options));

        return serviceCollection;
    }
}
