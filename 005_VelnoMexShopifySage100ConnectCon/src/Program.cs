/*
 * Builds and runs a generic host whose configuration comes from appsettings.json and whose
 * services are registered by a chain of extension methods, including AddConfiguration below, which
 * binds three configuration sections to options. The only hosted service is
 * ChangeDetectionService, and the host is told to ignore exceptions thrown by background services.
 * After Build and before RunAsync, InitializeLogger resolves IOfficeLineConfiguration from the
 * built container and attaches log4net appenders, one of them writing through SQL connections
 * built from that configuration. It then hands the host's ILoggerFactory to Logger.
 * InitializeLogger needs host.Services, so it can only run after Build.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk;
using VelnoMex.Shopify.Sage100Connect.Data.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection;
using VelnoMex.Shopify.Sage100Connect.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.ConsoleHost.Service;
using VelnoMex.Shopify.Sage100Connect.Model.ObjectCreation;
using VelnoMex.Shopify.Sage100Connect.Model.Provider;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Contracts;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Data;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Data.Configuration;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging.Appender;
using VelnoMex.Shopify.Sage100Connect.OrderService.Processing;
using VelnoMex.Shopify.Sage100Connect.OrderService.SData;
using VelnoMex.Shopify.Sage100Connect.OrderService.SData.Logging;
using VelnoMex.Shopify.Sage100Connect.Processing.Models;
using VelnoMex.Shopify.Sage100Connect.Processing.Service;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using log4net.Appender;
using log4net.Config;
using log4net;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Modules;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Scheduling;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Scheduler;
using Microsoft.Extensions.Options;
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;

namespace VelnoMex.Shopify.Sage100Connect.ConsoleHost
{
    public static class Program
    {
        public static async Task Main(params string[] args)
        {
            IHost host = new HostBuilder()
                .ConfigureAppConfiguration((hostBuilderContext, config) =>
                {
                    // No optional flag is passed, so the file is required: if it is missing,
                    // building the host throws instead of starting with empty configuration.
                    config.AddJsonFile("appsettings.json");
                })

                .ConfigureServices((context, serviceCollection) =>
                {
                    serviceCollection.AddLogging(l => l.AddConsole().AddGalrenor());
                    serviceCollection.AddCoreServices();
                    serviceCollection.AddConfiguration();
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

                    // Built once, on first resolution, from the bound serviceSettings section;
                    // InitializeLogger resolves it, so binding of serviceSettings happens no later
                    // than logger setup.
                    serviceCollection.AddSingleton<IOfficeLineConfiguration>(s => new OfficeLineConfigurationManager(s.GetRequiredService<IOptions<ServiceSettingsSection>>().Value));

                    // A failed start (no database) is logged and leaves the host running until it is stopped.
                    serviceCollection.Configure<HostOptions>(options => options.BackgroundServiceExceptionBehavior = BackgroundServiceExceptionBehavior.Ignore);
                    serviceCollection.AddHostedService<ChangeDetectionService>();
                }).Build();

            InitializeLogger(host);

            await host.RunAsync();
        }

        /// <summary>
        /// Registers options whose binding is deferred: each section is read only when its IOptions
        /// value is first requested, and keys missing from a section leave the defaults of the
        /// options class in place.
        /// </summary>
        private static IServiceCollection AddConfiguration(this IServiceCollection serviceCollection)
        {            
            serviceCollection
                .AddOptions<DatabaseConnectionConfiguration>()
                .Configure<IConfiguration>((options, configuration) =>
                {
                    configuration.GetSection("databaseConnection").Bind(options);
                });
            
            serviceCollection.AddOptions<ServiceSettingsSection>()
                .Configure<IConfiguration>((options, configuration) =>
                {
                    configuration.GetSection("serviceSettings").Bind(options);
                });

            serviceCollection.AddOptions<SchedulerOptions>()
                .Configure<IConfiguration>((options, configuration) => configuration.GetSection(SchedulerOptions.SectionName).Bind(options));
            // Exposes SchedulerOptions directly so consumers can take it without IOptions; the
            // singleton holds the value read at first resolution, so later configuration changes
            // are not seen.
            serviceCollection.AddSingleton(sp => sp.GetRequiredService<IOptions<SchedulerOptions>>().Value);

            return serviceCollection;
        }

        /// <summary>
        /// Attaches the log4net appenders inside the callback given to
        /// LoggerConfiguration.Configure, then initialises Logger with the host's logger factory.
        /// </summary>
        private static void InitializeLogger(IHost host)
        {
            LoggerConfiguration.Configure(hierarchy =>
            {
                var configuration = host.Services.GetRequiredService<IOfficeLineConfiguration>();

                // Rebuilds a connection from DefaultConnection's server, credentials, database,
                // pool size and encryption flags; its ConnectionString feeds the database
                // appender.
                var databaseConnectionConfiguration =
                    new DatabaseConnection(
                        configuration.DefaultConnection.Server,
                        configuration.DefaultConnection.User,
                        configuration.DefaultConnection.Password,
                        configuration.DefaultConnection.Database,
                        configuration.DefaultConnection.MaxPoolSize,
                        configuration.DefaultConnection.Encrypt,
                        configuration.DefaultConnection.TrustServerCertificate,
                        null);

                var velnoMexAppender = new VelnoMexAppender();
                // CreateConnection is a factory, so each call yields a new SqlConnection from the
                // same connection string; Level.All lets events of every level through to this
                // appender.
                var lbSysAppender = new LBSysEventsAppender
                {
                    CreateConnection = () =>
                        new SqlConnection(databaseConnectionConfiguration
                            .ConnectionString),
                    Level = log4net.Core.Level.All,
                    Name = "LBSysEventsAppender"
                };

                BasicConfigurator.Configure(velnoMexAppender);
                hierarchy.Root.AddAppender(velnoMexAppender);
                hierarchy.Root.AddAppender(lbSysAppender);

                // Without an API connection the callback ends here; otherwise it only logs an
                // informational message.
                if (!configuration.HasApiConnection) return;

                Logger.Info("Program", nameof(InitializeLogger), "Setting up ApiAppender");
            });

            // Logger receives the factory built from AddLogging, which carries the console
            // provider and the one added by AddGalrenor.
            Logger.Initialize(host.Services.GetRequiredService<ILoggerFactory>());
        }
    }
}
