/*
 * Hands out API clients per shop. Each client is created on its first request and cached by shop
 * ID and requested interface type. Shop settings come from the configured Mappings keyed by shop
 * ID. Each shop gets a single GraphQLHttpClient, built from the named "shopify" HttpClient with
 * the mapping's ApiUrl as endpoint and its ApiSecret as the X-Shopify-Access-Token header, and
 * every client type created for that shop wraps that same instance. Disposing the factory disposes
 * every cached client and every cached GraphQLHttpClient.
 */
using System.Collections.Concurrent;
using System.Net.Http.Headers;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Configuration;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Serialization;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Validation;
using GraphQL.Client.Http;
using GraphQL.Client.Serializer.SystemTextJson;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Factory;

/// <summary>
/// Gets a shopify client
/// </summary>
/// <remarks>
/// Factory for producing tenant specific instances of <see cref="GraphQLHttpClient"/>
/// </remarks>
public class GraphQLClientFactory : IGraphQLClientFactory, IDisposable
{
    /// <summary>
    /// Pairs the shop with the requested interface type, so a shop holds at most one client per
    /// interface and different shops never share a client instance.
    /// </summary>
    private readonly record struct ClientKey(short ShopId, Type ClientInterfaceType);
    
    /// <summary>
    /// Both caches are guarded by locking this dictionary, so the check-then-create steps in
    /// GetClient and GetGraphQlHttpClient run as one unit.
    /// </summary>
    private readonly ConcurrentDictionary<ClientKey, IBaseClient> _clientCache = new();
    /// <summary>
    /// One transport per shop, reused by every client type created for that shop.
    /// </summary>
    private readonly ConcurrentDictionary<short, GraphQLHttpClient> _graphQlClientCache = new();
    private readonly IServiceProvider _serviceProvider;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IOptions<ShopApiClientConfiguration> _options;

    public GraphQLClientFactory(IServiceProvider serviceProvider, IHttpClientFactory httpClientFactory, IOptions<ShopApiClientConfiguration> options)
    {
        _httpClientFactory = httpClientFactory;
        _serviceProvider = serviceProvider;
        _options = options;
    }

    /// <summary>
    /// Gets a Products/Locations Client which uses the Shopify GraphQL API
    /// </summary>
    public ILocationClient GetLocationClient(short shopId)
    {
        return GetClient<ILocationClient, LocationClient>(shopId);
    }

    /// <summary>
    /// Gets a Sales/Orders Client which uses the Shopify GraphQL API
    /// </summary>
    public IOrderClient GetOrderClient(short shopId)
    {
        return GetClient<IOrderClient, OrderClient>(shopId);
    }

    /// <summary>
    /// Gets a Products/Catalogs Client which uses the Shopify GraphQL API
    /// </summary>
    public ICatalogClient GetCatalogClient(short shopId)
    {
        return GetClient<ICatalogClient, CatalogClient>(shopId);
    }

    public IMarketWriteClient GetMarketWriteClient(short shopId)
    {
        return GetClient<IMarketWriteClient, MarketWriteClient>(shopId);
    }

    /// <summary>
    /// Gets a Products/Catalogs Client which uses the Shopify GraphQL API
    /// </summary>
    public ICatalogWriteClient GetCatalogWriteClient(short shopId)
    {
        return GetClient<ICatalogWriteClient, CatalogWriteClient>(shopId);
    }

    /// <summary>
    /// Gets a Products/Price Lists Client which uses the Shopify GraphQL API
    /// </summary>
    public IPriceListClient GetPriceListClient(short shopId)
    {
        return GetClient<IPriceListClient, PriceListClient>(shopId);
    }

    /// <summary>
    /// Gets a Products/Publications Client which uses the Shopify GraphQL API
    /// </summary>
    public IPublicationClient GetPublicationClient(short shopId)
    {
        return GetClient<IPublicationClient, PublicationClient>(shopId);
    }

    /// <summary>
    /// Gets a Files Client which uses the Shopify GraphQL API
    /// </summary>
    public IFileUploadClient GetFileUploadClient(short shopId)
    {
        return GetClient<IFileUploadClient, FileUploadClient>(shopId);
    }

    /// <summary>
    /// Gets a Products/Listings Client which uses the Shopify GraphQL API
    /// </summary>
    public IProductClient GetProductClient(short shopId)
    {
        return GetClient<IProductClient, ProductClient>(shopId);
    }

    /// <summary>
    /// Gets a Products/Inventory Client which uses the Shopify GraphQL API
    /// </summary>
    public IInventoryClient GetInventoryClient(short shopId)
    {
        return GetClient<IInventoryClient, InventoryClient>(shopId);
    }

    public IProductMediaClient GetProductMediaClient(short shopId)
    {
        return GetClient<IProductMediaClient, ProductMediaClient>(shopId);
    }

    public IImageFileClient GetImageFileClient(short shopId)
    {
        return GetClient<IImageFileClient, ImageFileClient>(shopId);
    }

    public IProductVariantClient GetProductVariantClient(short shopId)
    {
        return GetClient<IProductVariantClient, ProductVariantClient>(shopId);
    }

    public IProductBundleClient GetProductBundleClient(short shopId)
    {
        return GetClient<IProductBundleClient, ProductBundleClient>(shopId);
    }

    public IMetaObjectBulkClient GetMetaObjectBulkClient(short shopId)
    {
        return GetClient<IMetaObjectBulkClient, MetaObjectBulkClient>(shopId);
    }
    
    public IMetaFieldBulkClient GetMetaFieldBulkClient(short shopId)
    {
        return GetClient<IMetaFieldBulkClient, MetaFieldBulkClient>(shopId);
    }

    public IMetaFieldClient GetMetaFieldClient(short shopId)
    {
        return GetClient<IMetaFieldClient, MetaFieldClient>(shopId);
    }

    public IBulkOperationClient GetBulkOperationClient(short shopId)
    {
        return GetClient<IBulkOperationClient, BulkOperationClient>(shopId);
    }

    /// <summary>
    /// Activator.CreateInstance calls TClient's public constructor with a GraphQLHttpClient and a
    /// GraphQLResponseValidator, so every TClient needs a public constructor taking those two
    /// arguments. Without one, the call fails at runtime rather than at compile time.
    /// </summary>
    public TInterface GetClient<TInterface, TClient>(short shopId)
        where TInterface : IBaseClient
        where TClient : TInterface, IBaseClient
    {
        // Unknown shop IDs throw KeyNotFoundException and non-absolute ApiUrl values throw
        // UriFormatException. Both checks run before the cache lookup, so they apply even when a
        // client is already cached.
        if (!_options.Value.Mappings.TryGetValue(shopId, out var mapping))
        {
            throw new KeyNotFoundException($"Unable to find a client mapping for shopId: '{shopId}'!");
        }

        if (!Uri.TryCreate(mapping.ApiUrl, UriKind.Absolute, out var uri))
        {
            throw new UriFormatException("Unable to parse '" + mapping.ApiUrl + "' as a valid absolute URI!");
        }

        // Keyed by TInterface, not TClient. For example, shop 3 asking for ILocationClient twice
        // gets the same LocationClient both times.
        var cacheKey = new ClientKey(shopId, typeof(TInterface));

        // Lookup and creation share one lock, so two threads cannot both build a client for the
        // same key. GetGraphQlHttpClient takes the same lock again inside, which is allowed
        // because Monitor locks are re-entrant on the owning thread.
        lock (_clientCache)
        {
            if (_clientCache.TryGetValue(cacheKey, out var client))
            {
                return (TInterface)client;
            }

            // Resolved anew for each client created. Whether the instances are shared depends on
            // how the validator is registered in the container.
            var validator = _serviceProvider.GetRequiredService<GraphQLResponseValidator>();
            var graphQlHttpClient = GetGraphQlHttpClient(shopId);

            var clientInstance = (TInterface?)Activator.CreateInstance(typeof(TClient), graphQlHttpClient, validator);

            // TryAdd cannot lose a race here because every writer holds the lock.
            _clientCache.TryAdd(cacheKey, clientInstance!);

            return clientInstance!;
        }
    }

    /// <summary>
    /// Checks the mapping on its own, independently of GetClient, then returns the shop's cached
    /// GraphQLHttpClient or builds one.
    /// </summary>
    protected GraphQLHttpClient GetGraphQlHttpClient(short shopId)
    {
        if (!_options.Value.Mappings.TryGetValue(shopId, out var mapping))
        {
            throw new KeyNotFoundException($"Unable to find a client mapping for shopId: '{shopId}'!");
        }

        if (!Uri.TryCreate(mapping.ApiUrl, UriKind.Absolute, out var uri))
        {
            throw new UriFormatException("Unable to parse '" + mapping.ApiUrl + "' as a valid absolute URI!");
        }

        // Locks _clientCache, not _graphQlClientCache, so this creation path is serialized with
        // GetClient's.
        lock (_clientCache)
        {
            if (_graphQlClientCache.TryGetValue(shopId, out var client))
            {
                return client;
            }

            // Handlers and base settings come from whatever is registered under the name "shopify"
            // with IHttpClientFactory.
            var httpClient = _httpClientFactory.CreateClient("shopify");

            var graphQlOptions = new GraphQLHttpClientOptions
            {
                EndPoint = uri
            };

            // Responses are deserialized with the shared JsonSerializationOptions.Options, so
            // every client of every shop maps JSON the same way.
            var graphQlClient =
                new GraphQLHttpClient(graphQlOptions, new SystemTextJsonSerializer(JsonSerializationOptions.Options),
                    httpClient);

            // Set once on the default headers, so every request sent by any client of this shop
            // carries the shop's token.
            graphQlClient.HttpClient.DefaultRequestHeaders.Add("X-Shopify-Access-Token", mapping.ApiSecret);
            
            _graphQlClientCache.TryAdd(shopId, graphQlClient);
            
            return graphQlClient;
        }
    }

    /// <summary>
    /// Disposes the cached clients first, then the per-shop GraphQLHttpClients. Neither cache is
    /// cleared afterwards.
    /// </summary>
    public void Dispose()
    {
        foreach (var (_, clientInstance) in _clientCache)
        {
            if (clientInstance is IDisposable disposable)
            {
                disposable.Dispose();
            }
        }

        foreach (var (_, clientInstance) in _graphQlClientCache)
        {
            if (clientInstance is IDisposable disposable)
            {
                disposable.Dispose();
            }
        }
    }
}
