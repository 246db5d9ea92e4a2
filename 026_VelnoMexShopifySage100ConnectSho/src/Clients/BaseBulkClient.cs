/*
 * Supplies bulk-operation helpers to derived clients. One helper starts a bulk mutation that runs
 * against a file already staged for upload. The other reads back the state of a bulk operation by
 * its ID. Both build a GraphQL document and an anonymous variables object, then hand them to the
 * base class's SendMutationAsync or SendQueryAsync, which validate the response and wrap
 * unexpected failures.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Validation;
using GraphQL.Client.Http;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Clients;

public abstract class BaseBulkClient(
    GraphQLHttpClient client,
    GraphQLResponseValidator graphQlResponseValidator)
    : BaseClient(client, graphQlResponseValidator), IBaseBulkClient
{
    /// <summary>
    /// Runs mutationQuery in bulk, once per line of the staged file at variablesFileUploadPath,
    /// which is passed as stagedUploadPath. Returns the container holding bulkOperation and
    /// userErrors, which may be null when the response has no data.
    /// </summary>
    protected async Task<BulkOperationContainerDto?> DoBulkOperationAsync(
        string mutationQuery,
        string variablesFileUploadPath,
        CancellationToken cancellationToken)
    {
        const string mutationAction =
            """
            mutation bulkMutation($mutation: String!, $uploadPath: String!) {
              bulkOperationRunMutation(mutation: $mutation, stagedUploadPath: $uploadPath) {
                bulkOperation {
                  rootObjectCount
                  partialDataUrl
                  completedAt
                  errorCode
                  createdAt
                  fileSize
                  status
                  id
                  query
                  url
                },
                userErrors {
                  code,
                  field,
                  message
                }
              }
            }
            """;

        // These property names must match the $mutation and $uploadPath variables declared in the
        // document above, or the server rejects the request.
        var variables = new
        {
            mutation = mutationQuery,
            uploadPath = variablesFileUploadPath
        };

        var result = await SendMutationAsync<BulkOperationContainerDto>(mutationAction,
            variables,
            cancellationToken);

        return result;
    }

    /// <summary>
    /// Unwraps the response to its nested bulkOperation node, so the caller gets null when the
    /// response data is null or carries no bulkOperation.
    /// </summary>
    public async Task<BulkStatusDto?> GetBulkStatusByIdAsync(string bulkId, CancellationToken cancellationToken)
    {
        const string query =
            """
            query bulkStatus($id: ID!) {
              bulkOperation(id: $id) {
              createdAt
              completedAt
              errorCode
              fileSize
              id
              objectCount
              query
              status
              type
              url
              partialDataUrl
              }
            }
            """;

        var variables = new { id = bulkId };

        var result = await SendQueryAsync<BulkStatusResponseDto>(query,
            variables,
            cancellationToken);

        return result?.BulkOperation;
    }
}
