/*
 * Stand-in for GraphQL.Client.Http.GraphQLHttpClient and GraphQLHttpClientOptions, and the
 * GraphQL.Client.Abstractions.IGraphQLClient contract (not served): POSTs {query, variables} as JSON
 * to the endpoint with the given HttpClient and reads {data, errors}. An answer that is not 2xx
 * throws.
 */
using System.Text;
using GraphQL.Client.Abstractions;
using GraphQL.Client.Serializer.SystemTextJson;

namespace GraphQL.Client.Abstractions
{
    public interface IGraphQLClient
    {
        Task<GraphQLResponse<T>> SendQueryAsync<T>(GraphQLRequest request, CancellationToken cancellationToken = default);

        Task<GraphQLResponse<T>> SendMutationAsync<T>(GraphQLRequest request, CancellationToken cancellationToken = default);
    }
}

namespace GraphQL.Client.Http
{
    public class GraphQLHttpClientOptions
    {
        public Uri? EndPoint { get; set; }
    }

    public class GraphQLHttpClient(GraphQLHttpClientOptions options, SystemTextJsonSerializer serializer, HttpClient httpClient)
        : IGraphQLClient, IDisposable
    {
        public GraphQLHttpClientOptions Options { get; } = options;

        public HttpClient HttpClient { get; } = httpClient;

        public Task<GraphQLResponse<T>> SendQueryAsync<T>(GraphQLRequest request, CancellationToken cancellationToken = default) =>
            SendAsync<T>(request, cancellationToken);

        public Task<GraphQLResponse<T>> SendMutationAsync<T>(GraphQLRequest request, CancellationToken cancellationToken = default) =>
            SendAsync<T>(request, cancellationToken);

        private async Task<GraphQLResponse<T>> SendAsync<T>(GraphQLRequest request, CancellationToken cancellationToken)
        {
            using var content = new StringContent(serializer.SerializeToString(request), Encoding.UTF8, "application/json");
            using var response = await HttpClient.PostAsync(Options.EndPoint, content, cancellationToken);
            response.EnsureSuccessStatusCode();

            await using var stream = await response.Content.ReadAsStreamAsync(cancellationToken);
            return await serializer.DeserializeFromUtf8StreamAsync<T>(stream, cancellationToken);
        }

        /// <summary>
        /// The HttpClient belongs to the IHttpClientFactory that handed it in, so nothing is released here.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
