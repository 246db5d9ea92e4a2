/*
 * Lets System.Text.Json handle every enum type through the description converter: CanConvert
 * accepts any enum, and CreateConverter closes JsonEnumDescriptionConverter<> over the requested
 * type by reflection and creates it with its parameterless constructor.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Serialization;

/// <summary>
/// Factory for creating JsonConverter instances that handle enums with Description attributes
/// </summary>
public class JsonEnumDescriptionConverterFactory : JsonConverterFactory
{
    public override bool CanConvert(Type typeToConvert)
    {
        return typeToConvert.IsEnum;
    }

    public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
    {
        var converterType = typeof(JsonEnumDescriptionConverter<>).MakeGenericType(typeToConvert);
        return (JsonConverter)Activator.CreateInstance(converterType)!;
    }
}
