using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.View;

namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.View;

/// <summary>
/// Maps standard view names to the views that replace them, ignoring case. Until Initialize is
/// called, every name resolves to itself.
/// </summary>
public class ViewOverrideRegistry : IViewOverrideRegistry
{
    private IReadOnlyDictionary<string, string> _overrides = new Dictionary<string, string>();

    public void Initialize(IReadOnlyDictionary<string, string> overrides)
    {
        _overrides = new Dictionary<string, string>(overrides, StringComparer.OrdinalIgnoreCase);
    }

    public string ResolveEffectiveViewName(string standardViewName) =>
        _overrides.TryGetValue(standardViewName, out var viewName) ? viewName : standardViewName;

    public bool HasOverride(string standardViewName) => _overrides.ContainsKey(standardViewName);
}
