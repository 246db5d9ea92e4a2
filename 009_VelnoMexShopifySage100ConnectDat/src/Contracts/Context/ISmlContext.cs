using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;

public interface ISmlContext
{
    /// <summary>
    /// Characteristics assigned to the category with the given Shopify GID.
    /// </summary>
    Task<ErpPrimaryKey[]> GetCharacteristicKeysForCategoryAsync(string categoryGid, short shopId);

    /// <summary>
    /// Values of the characteristic with the given Shopify GID.
    /// </summary>
    Task<ErpPrimaryKey[]> GetValueKeysForCharacteristicAsync(string characteristicGid, short shopId);

    /// <summary>
    /// Assignments of the value with the given Shopify GID.
    /// </summary>
    Task<ErpPrimaryKey[]> GetAssignmentKeysForValueAsync(string valueGid, short shopId);

    /// <summary>
    /// Assignments of the product with the given Shopify GID.
    /// </summary>
    Task<ErpPrimaryKey[]> GetAssignmentKeysForProductAsync(string productGid, short shopId);
}
