/*
 * Registers the Shopify client services as singletons and configures a named "shopify" HttpClient
 * with one extra message handler. The handler is chosen from ShopApiClientConfiguration each time
 * the factory builds that client's pipeline. It is the standard Microsoft logging handler by
 * default, or GraphQlFullLoggerHandler, which logs whole request and response bodies, when
 * DebugGraphQl is set. IOptions<ShopApiClientConfiguration> and logging must be registered before
 * the pipeline is built.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Configuration;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Bulk;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Factory;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Logging;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Bulk;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Configuration;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Parser;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Validation;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Http.Logging;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient;

/// <summary>
/// Provides extension methods for registering Shopify client services in the dependency injection container.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers the Shopify client services in the specified dependency injection container.
    /// </summary>
    public static IServiceCollection AddShopifyClientServices(this IServiceCollection serviceCollection)
    {
        serviceCollection
            .AddHttpClient()
            .AddSingleton<GraphQLResponseValidator>();
        // TryAdd keeps any INoUpdateFieldConfiguration registered earlier; the empty
        // implementation is only a fallback.
        serviceCollection.TryAddSingleton<INoUpdateFieldConfiguration, EmptyNoUpdateFieldConfiguration>();
        // GraphQlFullLoggerHandler is transient because a delegating handler belongs to one
        // pipeline, so each pipeline the factory builds needs its own instance.
        serviceCollection
            .AddSingleton<JsonLParser>()
            .AddSingleton<IBulkFileClient, BulkFileClient>()
            .AddSingleton<IGraphQLClientFactory, GraphQLClientFactory>()
            .AddSingleton<IBulkResultReader, BulkResultReader>()
            .AddSingleton<IBulkQueryRunner, BulkQueryRunner>()
            .AddTransient<GraphQlFullLoggerHandler>()
            .AddHttpClient("shopify")
            .AddHttpMessageHandler(sp =>
            {
                var msLogger = sp.GetRequiredService<ILogger<LoggingHttpMessageHandler>>();
                var config = sp.GetRequiredService<IOptions<ShopApiClientConfiguration>>().Value;

                // The option is read when the handler is created, not on each request.
                if (!config.DebugGraphQl)
                {
                    return new LoggingHttpMessageHandler(msLogger);
                }

                return sp.GetRequiredService<GraphQlFullLoggerHandler>();
            });


        // The chained calls end in an IHttpClientBuilder, so the original collection is returned
        // for further chaining.
        return serviceCollection;
    }
}
