namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;

public interface IConfigSettingsContext
{
    /// <summary>Resolved config value for (shop, group, name), or null if absent</summary>
    Task<string?> GetValueAsync(short shopId, string group, string name);
    Task<bool> GetBoolAsync(short shopId, string group, string name, bool defaultValue);
}
