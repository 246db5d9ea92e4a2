/*
 * Starts bulk metafieldsSet mutations from an uploaded JSONL file, and DoBulkOperationAsync in the
 * base class runs the given mutation once per file line. The two methods differ only in the line
 * shape they accept: one metafield per line as flat variables, or a list of metafields per line.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Validation;
using GraphQL.Client.Http;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Clients;

public class MetaFieldBulkClient : BaseBulkClient, IMetaFieldBulkClient
{
    public MetaFieldBulkClient(GraphQLHttpClient client,
        GraphQLResponseValidator graphQlResponseValidator) : base(client, graphQlResponseValidator)
    {
    }

    /// <summary>
    /// Every line must carry ownerId, namespace, key, type and value. The mutation wraps them into
    /// a one-element metafields list, so each line writes exactly one metafield.
    /// </summary>
    public async Task<BulkOperationContainerDto> SetMetaFieldsAsync(
        string fileUploadPath,
        CancellationToken cancellationToken)
    {
        const string query = """
                             mutation ($ownerId: ID!, $namespace: String!, $key: String!, $type: String!, $value: String!) {
                                 metafieldsSet(metafields: [{
                                     ownerId: $ownerId
                                     namespace: $namespace
                                     key: $key
                                     type: $type
                                     value: $value
                                 }]) {
                                     metafields {
                                         id
                                         namespace
                                         key
                                     }
                                     userErrors {
                                         field
                                         message
                                         code
                                     }
                                 }
                             }
                             """;

        return await DoBulkOperationAsync(query, fileUploadPath, cancellationToken);
    }

    /// <summary>
    /// Every line must carry a metafields array of MetafieldsSetInput objects. Several metafields
    /// are then written per mutation, which needs fewer lines than SetMetaFieldsAsync for the same
    /// data.
    /// </summary>
    public async Task<BulkOperationContainerDto> SetMetaFieldBatchesAsync(
        string fileUploadPath,
        CancellationToken cancellationToken)
    {
        const string query = """
                             mutation ($metafields: [MetafieldsSetInput!]!) {
                               metafieldsSet(metafields: $metafields) {
                                 metafields {
                                   id
                                   namespace
                                   key
                                 }
                                 userErrors {
                                   field
                                   message
                                   code
                                 }
                               }
                             }
                             """;

        return await DoBulkOperationAsync(query, fileUploadPath, cancellationToken);
    }
}
