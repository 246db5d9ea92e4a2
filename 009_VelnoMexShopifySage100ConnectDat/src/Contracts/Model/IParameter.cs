/*
 * Named parameter bound to a reflected property that parses string input into a typed value. Its
 * output may be null when TryGetValue returns false.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;

public interface IParameter
{
    string Name { get; }
    string Description { get; }
    bool IsMandatory { get; set; }
    PropertyInfo Property { get; }
    bool TryGetValue<T>(string input, [MaybeNullWhen(false)] out T output);
    bool TryGetValue(string input, Type targetType, [MaybeNullWhen(false)] out object value);
}
