/*
 * Stand-in for GraphQL.GraphQLRequest, GraphQLResponse<T>, GraphQLError and GraphQLLocation of the
 * GraphQL.Client packages (not served): the request document with its variables, and the
 * {data, errors} answer as the shop clients read it.
 */
using System.Text.Json.Serialization;

namespace GraphQL;

public class GraphQLRequest(string query, object? variables = null)
{
    [JsonPropertyName("query")]
    public string Query { get; set; } = query;

    [JsonPropertyName("variables")]
    public object? Variables { get; set; } = variables;
}

public class GraphQLResponse<T>
{
    [JsonPropertyName("data")]
    public T Data { get; set; } = default!;

    /// <summary>
    /// Null when the answer carries no errors.
    /// </summary>
    [JsonPropertyName("errors")]
    public GraphQLError[]? Errors { get; set; }
}

public class GraphQLError
{
    [JsonPropertyName("message")]
    public string Message { get; set; } = string.Empty;

    [JsonPropertyName("locations")]
    public GraphQLLocation[]? Locations { get; set; }

    [JsonPropertyName("extensions")]
    public Dictionary<string, object>? Extensions { get; set; }
}

public class GraphQLLocation
{
    [JsonPropertyName("line")]
    public uint Line { get; set; }

    [JsonPropertyName("column")]
    public uint Column { get; set; }
}
