using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Result;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;

public interface IPrimaryKeyManager
{
    Task<IPrimaryKeyDefinition> GetPrimaryKeyDefinitionAsync(string modelName);

    Task<string?> GetShopifyIdAsync(short shopId, string modelName, ErpPrimaryKey erpPrimaryKey);

    /// <summary>
    /// Writes the given model key mappings and returns one result per mapping.
    /// </summary>
    Task<IPrimaryKeyUpdateResult[]> UpdatePrimaryKeyMappingsAsync(IEnumerable<IModelKeyMapping> modelKeyMappings);

    /// <summary>
    /// Inserts outstanding <c>Config.ShopObjectKeys</c> rows as described by
    /// <see cref="PrimaryKeyMappingQuery"/>. Returns the number of rows actually inserted.
    /// </summary>
    Task<int> InsertMappingsFromQueryAsync(string modelName, PrimaryKeyMappingQuery query, CancellationToken cancellationToken);

    Task<ErpPrimaryKey[]> GetErpPrimaryKeysAsync(string modelName, ShopifyPrimaryKey shopifyPrimaryKey);
}
