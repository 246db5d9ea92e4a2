/*
 * Maps standard view names to overrides: Initialize takes the name map, and the other two members
 * query a single name.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.View;

public interface IViewOverrideRegistry
{
    void Initialize(IReadOnlyDictionary<string, string> overrides);
    string ResolveEffectiveViewName(string standardViewName);
    bool HasOverride(string standardViewName);
}
