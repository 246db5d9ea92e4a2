/*
 * Loads the country-of-origin mapping as a read-only string-to-string dictionary.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context
{
    public interface ICountryOfOriginMappingContext
    {
        Task<IReadOnlyDictionary<string, string>> GetMappingsAsync();
    }
}
