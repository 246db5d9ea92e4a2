/*
 * Supplies serializer settings that omit nulls when writing, use camelCase names, write enums as
 * descriptions and allow nesting up to depth 128.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Serialization;

public static class JsonSerializationOptions
{
    /// <summary>
    /// Each access builds a new instance, so a caller can change the returned options without
    /// affecting other callers.
    /// </summary>
    public static JsonSerializerOptions Options =>
        new()
        {
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            Converters =
            {
                new JsonEnumDescriptionConverterFactory()
            },
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            MaxDepth = 128
        };
}
