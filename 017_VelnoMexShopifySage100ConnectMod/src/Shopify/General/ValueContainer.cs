using System.Text.Json;
using System.Text.Json.Serialization;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.General;

/// <summary>
/// Wraps a scalar field; the JSON carries the plain value, which the converter reads into <see cref="Value"/>.
/// </summary>
[JsonConverter(typeof(ValueContainerConverterFactory))]
public class ValueContainer<T>
{
    public T? Value { get; init; }

    public override string? ToString() => Value?.ToString();
}

public class ValueContainerConverterFactory : JsonConverterFactory
{
    public override bool CanConvert(Type typeToConvert) =>
        typeToConvert.IsGenericType && typeToConvert.GetGenericTypeDefinition() == typeof(ValueContainer<>);

    public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options) =>
        (JsonConverter)Activator.CreateInstance(typeof(ValueContainerConverter<>).MakeGenericType(typeToConvert.GetGenericArguments()[0]))!;

    private class ValueContainerConverter<T> : JsonConverter<ValueContainer<T>>
    {
        public override ValueContainer<T> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
            new() { Value = JsonSerializer.Deserialize<T>(ref reader, options) };

        public override void Write(Utf8JsonWriter writer, ValueContainer<T> value, JsonSerializerOptions options) =>
            JsonSerializer.Serialize(writer, value.Value, options);
    }
}

/// <summary>
/// The extensions block of a GraphQL answer (query cost and the like), kept as it arrives.
/// </summary>
public class Extensions : Dictionary<string, object>;
