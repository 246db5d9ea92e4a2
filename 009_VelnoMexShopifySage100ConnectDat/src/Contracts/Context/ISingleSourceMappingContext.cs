using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;

public interface ISingleSourceMappingContext
{
    /// <summary>
    /// Gets the singlesource mappings for the specified model only.
    /// </summary>
    Task<ISingleSourceMapping[]> GetSingleSourceMappingsAsync(string modelName);

    /// <summary>
    /// Gets the singlesource mappings for the specified models only.
    /// </summary>
    Task<ISingleSourceMapping[]> GetSingleSourceMappingsAsync(string[] modelNames);
}
