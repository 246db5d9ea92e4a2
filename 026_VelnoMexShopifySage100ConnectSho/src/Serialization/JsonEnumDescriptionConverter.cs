/*
 * Converts enum values to and from JSON strings using each member's Description text, or the
 * member name when there is none; numbers are also accepted on read. The lookup tables are built
 * once per enum type in the static constructor and shared by every converter instance of that
 * type.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Serialization;

/// <summary>
/// Generic JsonConverter that reads enums via [Description] instead of Enum.Parse
/// handles duplicate descriptions
/// </summary>
public class JsonEnumDescriptionConverter<TEnum> : JsonConverter<TEnum>
    where TEnum : struct, Enum
{
    /// <summary>
    /// When two members share a numeric value, the later field overwrites the earlier text.
    /// </summary>
    private static readonly ConcurrentDictionary<TEnum, string> EnumToString = new();
    /// <summary>
    /// Matching ignores case, so "active" and "ACTIVE" find the same member; with duplicate
    /// descriptions the later field wins.
    /// </summary>
    private static readonly ConcurrentDictionary<string, TEnum> StringToEnum = new(StringComparer.OrdinalIgnoreCase);

    static JsonEnumDescriptionConverter()
    {
        foreach (var field in typeof(TEnum).GetFields(BindingFlags.Public | BindingFlags.Static))
        {
            if (field.GetValue(null) is not TEnum value)
                continue;

            var desc = field.GetCustomAttribute<DescriptionAttribute>()?.Description
                       ?? field.Name;

            EnumToString[value] = desc;
            StringToEnum[desc] = value;
        }
    }

    public override TEnum Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.String)
        {
            var str = reader.GetString();
            if (str != null && StringToEnum.TryGetValue(str, out var value))
                return value;
        }

        // Numbers are cast without checking that the enum defines them, so 99 becomes (TEnum)99.
        if (reader.TokenType == JsonTokenType.Number && reader.TryGetInt32(out var intVal))
            return (TEnum)Enum.ToObject(typeof(TEnum), intVal);

        throw new JsonException($"Der Wert '{reader.GetString()}' kann nicht in den Enum {typeof(TEnum).Name} konvertiert werden.");
    }

    public override void Write(Utf8JsonWriter writer, TEnum value, JsonSerializerOptions options)
    {
        // Values missing from the map, such as undefined numbers, are written through ToString,
        // which gives the number as text.
        writer.WriteStringValue(EnumToString.TryGetValue(value, out var s) ? s : value.ToString());
    }
}
