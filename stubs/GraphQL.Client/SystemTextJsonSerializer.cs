/*
 * Stand-in for GraphQL.Client.Serializer.SystemTextJson.SystemTextJsonSerializer (not served): writes
 * the request and reads the answer with the given System.Text.Json options.
 */
using System.Text.Json;

namespace GraphQL.Client.Serializer.SystemTextJson;

public class SystemTextJsonSerializer(JsonSerializerOptions options)
{
    public JsonSerializerOptions Options { get; } = options;

    public string SerializeToString(GraphQLRequest request) => JsonSerializer.Serialize(request, Options);

    public async Task<GraphQLResponse<T>> DeserializeFromUtf8StreamAsync<T>(Stream stream, CancellationToken cancellationToken) =>
        await JsonSerializer.DeserializeAsync<GraphQLResponse<T>>(stream, Options, cancellationToken)
        ?? throw new JsonException("The GraphQL answer is empty.");
}
