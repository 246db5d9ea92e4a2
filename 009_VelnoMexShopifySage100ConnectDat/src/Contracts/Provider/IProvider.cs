/*
 * Base contract for cloneable providers. A provider exposes named parameters, a label and a
 * description. It is set up either from raw string values or from an object property, and can read
 * typed parameter values back out of a string list.
 */
using System.Diagnostics.CodeAnalysis;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Provider;

public interface IProvider : ICloneable
{
    IEnumerable<IParameter> Parameters { get; }
    string Identifier { get; }
    string Label { get; }
    string Description { get; }

    void Initialize(string[] parameterValues);
    Task InitializeAsync(IObjectProperty objectProperty);
    
    bool TryGetParameterValue<T>(string parameterName, IReadOnlyList<string> input, [MaybeNullWhen(false)] out T value);
}
