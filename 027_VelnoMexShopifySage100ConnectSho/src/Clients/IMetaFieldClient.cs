/*
 * Client contract for metafields on single owners. It sets a list of inputs on one owner id,
 * deletes metafields by identifier, and checks for or creates a metafield definition.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Metafield;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Metafields;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;

public interface IMetaFieldClient : IBaseClient
{
    Task<MetaFieldsSetData> SetMetaFieldsAsync(
        string ownerId,
        IReadOnlyList<MetaFieldInput> metaFields,
        CancellationToken cancellationToken);

    Task<MetaFieldsDeleteData> DeleteMetaFieldsAsync(
        IReadOnlyList<MetaFieldIdentifier> metaFields,
        CancellationToken cancellationToken);

    /// <summary>
    /// Returns only a yes or no answer for the owner type, namespace and key. Creating a missing
    /// definition is a separate call to CreateDefinitionAsync.
    /// </summary>
    Task<bool> HasDefinitionAsync(string ownerType, string metaFieldNamespace, string key, CancellationToken cancellationToken);

    Task<MetaFieldDefinitionCreateData> CreateDefinitionAsync(MetaFieldDefinitionInput definition, CancellationToken cancellationToken);
}
