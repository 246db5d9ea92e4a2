/*
 * Starts a bulk create-or-update job for custom objects by handing a fixed per-record upsert
 * mutation and the path of an already uploaded file to the base class's DoBulkOperationAsync,
 * returning its result.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Validation;
using GraphQL.Client.Http;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Clients;
public class MetaObjectBulkClient
    : BaseBulkClient, IMetaObjectBulkClient
{
    public MetaObjectBulkClient(
        GraphQLHttpClient client,
        GraphQLResponseValidator graphQlResponseValidator
    ) : base(client, graphQlResponseValidator) { }

    public async Task<BulkOperationContainerDto?> UpsertMetaObjectsAsync(
        string fileUploadPath,
        CancellationToken cancellationToken
    )
    {
        // The mutation's only variables are $handle and $metaobject, so the uploaded file's
        // entries must supply both; userErrors includes code for per-record failures.
        string mutation = @"mutation ($handle: MetaobjectHandleInput!, $metaobject: MetaobjectUpsertInput!) {
  metaobjectUpsert(handle: $handle, metaobject: $metaobject) {
    metaobject {
      id
      type
      handle
    }
    userErrors {
      field
      message
      code
    }
  }
}";

        return await DoBulkOperationAsync(mutation, fileUploadPath, cancellationToken);
    }
}
