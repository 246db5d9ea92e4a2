/*
 * Wraps the GraphQL bulk-operation calls: starting a bulk query, starting a bulk mutation against
 * a staged upload path, reading one operation's state by id, reading the current operation of a
 * kind, and cancelling. Each method keeps its GraphQL document as a string and passes variables as
 * an anonymous object to the inherited SendMutationAsync or SendQueryAsync. Those calls run with
 * the client and validator handed to the base constructor. The two query methods unwrap the
 * response to its inner status object and return null when no response object comes back.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Validation;
using GraphQL.Client.Http;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Clients;

internal class BulkOperationClient : BaseClient, IBulkOperationClient
{
    public BulkOperationClient(GraphQLHttpClient client, GraphQLResponseValidator graphQlResponseValidator) :
        base(client, graphQlResponseValidator)
    {
    }


    //https://shopify.dev/docs/api/admin-graphql/2021-07/mutations/bulkOperationRunQuery
    public Task<BulkQueryContainerDto?> RunQueryAsync(string query, CancellationToken cancellationToken)
    {
        // Asks for the new operation's fields plus userErrors, so a caller can see why the start
        // was refused when no operation is returned.
        var queryString =
            @"mutation bulkQuery($query: String!) {
  bulkOperationRunQuery(query: $query) {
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
}";

        // The anonymous member name query binds to the $query variable.
        return SendMutationAsync<BulkQueryContainerDto>(queryString, new { query }, cancellationToken);
    }

    //https://shopify.dev/docs/api/admin-graphql/2021-07/mutations/bulkOperationRunMutation
    public Task<BulkOperationContainerDto?> RunMutationAsync(string mutation, string stagedUploadPath,
        CancellationToken cancellationToken)
    {
        var queryString =
            @"mutation bulkMutation($mutation: String!, $uploadPath: String!) {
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
}";

        // stagedUploadPath is renamed to uploadPath because the document declares $uploadPath. The
        // names must match, or the variable is missing.
        return SendMutationAsync<BulkOperationContainerDto>(queryString,
            new { mutation, uploadPath = stagedUploadPath }, cancellationToken);
    }

    //https://shopify.dev/docs/api/admin-graphql/2021-07/queries/bulkOperation
    public async Task<BulkStatusDto?> GetStateAsync(string bulkId, CancellationToken cancellationToken)
    {
        // Unlike the start mutations, this selection reads objectCount and type rather than
        // rootObjectCount.
        var queryString =
            @"query bulkStatus($id: ID!) {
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
}";
        var response =
            await SendQueryAsync<BulkStatusResponseDto?>(queryString, new { id = bulkId }, cancellationToken);

        return response?.BulkOperation;
    }

    //https://shopify.dev/docs/api/admin-graphql/2021-07/queries/currentbulkoperation
    public async Task<BulkStatusDto?> GetCurrentAsync(BulkOperationKind kind, CancellationToken cancellationToken)
    {
        var queryString =
            @"query currentBulk($type: BulkOperationType!) {
  currentBulkOperation(type: $type) {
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
}";
        var response =
            await SendQueryAsync<CurrentBulkOperationResponseDto?>(queryString, new { type = kind.ToString().ToUpperInvariant() },
                cancellationToken);

        return response?.CurrentBulkOperation;
    }

    //https://shopify.dev/docs/api/admin-graphql/2021-07/queries/node#example-query-the-status-and-url-of-a-bulk-operation-by-its-id
    public Task<BulkCancelContainerDto?> CancelAsync(string bulkId, CancellationToken cancellationToken)
    {
        var queryString =
            @"mutation bulkCancel($id: ID!) {
  bulkOperationCancel(id: $id) {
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
}";

        // Returns the cancelled operation and any userErrors in the container DTO.
        return SendMutationAsync<BulkCancelContainerDto>(queryString, new { id = bulkId }, cancellationToken);
    }
}
