using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;

public interface IProductContext
{
    Task<string> GetVariationNameAsync(ErpPrimaryKey primaryKey);

    /// <summary>
    /// The staged Sage100 variations of <paramref name="primaryKey"/>'s article, keyed by
    /// SKU and mapped to their variation id.
    /// </summary>
    Task<IReadOnlyDictionary<string, int>> GetVariationIdsBySkuAsync(ErpPrimaryKey primaryKey, short shopId);

    /// <summary>
    /// The keys of every head article whose bundle carries <paramref name="componentKey"/>.
    /// </summary>
    Task<ErpPrimaryKey[]> GetBundleHeadKeysForComponentAsync(ErpPrimaryKey componentKey, short shopId);
}
