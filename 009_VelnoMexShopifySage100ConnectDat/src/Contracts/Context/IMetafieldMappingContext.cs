using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;

public interface IMetafieldMappingContext
{
    /// <summary>
    /// Loads the erp→shopify metafield mapping rows for the specified model.
    /// </summary>
    Task<IReadOnlyList<MetafieldMapping>> GetMappingsAsync(string modelName);
}
