/*
 * Base for GraphQL API clients. It holds the GraphQLHttpClient and response validator given at
 * construction and offers query and mutation helpers that send a request, run the validator and
 * return the deserialized data. ShopifyThrottleException and ShopifyApiException pass through
 * unchanged, while any other exception is wrapped in a ShopifyApiException that carries the query
 * and variables. Disposing the client disposes the GraphQLHttpClient it was built with.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Exceptions;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Shopify.Mutation;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Exceptions;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Validation;
using GraphQL;
using GraphQL.Client.Http;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Clients;

public abstract class BaseClient : IBaseClient
{
    private readonly GraphQLHttpClient _client;
    protected GraphQLResponseValidator ResponseValidator { get; }

    protected BaseClient(GraphQLHttpClient client, GraphQLResponseValidator graphQlResponseValidator)
    {
        ResponseValidator = graphQlResponseValidator;
        _client = client;
    }

    protected GraphQLHttpClient GetGraphQlHttpClient()
    {
        return _client;
    }

    /// <summary>
    /// TResult must implement IMutationContainerDto so that its user messages can be handed to the
    /// validator along with the transport response. The query path has no such messages to pass.
    /// </summary>
    protected async Task<TResult?> SendMutationAsync<TResult>(
        string query,
        object variables,
        CancellationToken cancellationToken)
        where TResult : IMutationContainerDto
    {
        try
        {
            var shopClient = GetGraphQlHttpClient();
            var request = new GraphQLRequest(query, variables);

            var graphQlResponse = await shopClient.SendMutationAsync<TResult>(request, cancellationToken);

            // Validation runs before the data is returned, so a response with errors surfaces as
            // an exception rather than as partial data.
            ResponseValidator.EnsureSuccess(graphQlResponse, query, variables, graphQlResponse.Data?.GetUserMessages());

            return graphQlResponse.Data;
        }
        catch (ShopifyThrottleException)
        {
            // Rethrown as-is so callers can still tell throttling apart from other API failures.
            // Without these two clauses the generic catch below would rewrap them.
            throw;
        }
        catch (ShopifyApiException)
        {
            throw;
        }
        catch (Exception e)
        {
            // Wraps transport, serialization and other unexpected failures, keeping the original
            // exception as the inner exception.
            throw new ShopifyApiException("An error occured running a mutation", query, null, null, variables, e);
        }
    }

    protected async Task<TResult?> SendQueryAsync<TResult>(string query, object variables,
        CancellationToken cancellationToken)
    {
        try
        {
            var shopClient = GetGraphQlHttpClient();
            var request = new GraphQLRequest(query, variables);

            var graphQlResponse = await shopClient.SendQueryAsync<TResult>(request, cancellationToken);

            ResponseValidator.EnsureSuccess(graphQlResponse, query, variables);

            return graphQlResponse.Data;
        }
        catch (ShopifyThrottleException)
        {
            throw;
        }
        catch (ShopifyApiException)
        {
            throw;
        }
        catch (Exception e)
        {
            throw new ShopifyApiException("An error occured running a query", query, null, null, variables, e);
        }
    }

    public virtual void Dispose()
    {
        _client.Dispose();
    }
}
