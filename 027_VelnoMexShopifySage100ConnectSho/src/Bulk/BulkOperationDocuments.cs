/*
 * Holds the GraphQL text sent to Shopify for bulk operations. Three mutation documents start a
 * bulk query, start a bulk mutation whose variables sit at a staged upload path, or cancel an
 * operation by id. Each of them selects the operation together with userErrors (code, field,
 * message). Two query documents read one operation, either by its id or as the current operation
 * of a given BulkOperationType. Those two share a single field list that is spliced into them at
 * compile time.
 */
namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Bulk;

/// <summary>
/// GraphQL-документы bulk-операций.
/// </summary>
public static class BulkOperationDocuments
{
    /// <summary>
    /// Field list shared by StatusById and CurrentByKind. Because it is a const, those two
    /// interpolated constants are fixed at compile time, and the doubled braces in them become
    /// literal GraphQL braces. It selects objectCount and type, which the run and cancel documents
    /// do not select, and it has no rootObjectCount. GraphQL treats the \r\n separators here and
    /// the \n in the templates alike, as plain whitespace.
    /// </summary>
    private const string OperationFields = "  createdAt\r\n  completedAt\r\n  errorCode\r\n  fileSize\r\n  id\r\n  objectCount\r\n  query\r\n  status\r\n  type\r\n  url\r\n  partialDataUrl";

    /// <summary>
    /// Document for bulkOperationRunMutation.
    /// </summary>
    public const string RunMutation = "mutation bulkMutation($mutation: String!, $uploadPath: String!) {\r\n  bulkOperationRunMutation(mutation: $mutation, stagedUploadPath: $uploadPath) {\r\n    bulkOperation {\r\n      rootObjectCount\r\n      partialDataUrl\r\n      completedAt\r\n      errorCode\r\n      createdAt\r\n      fileSize\r\n      status\r\n      id\r\n      query\r\n      url\r\n    },\r\n    userErrors {\r\n      code,\r\n      field,\r\n      message\r\n    }\r\n  }\r\n}";

    /// <summary>
    /// Document for bulkOperationRunQuery.
    /// </summary>
    public const string RunQuery = "mutation bulkQuery($query: String!) {\r\n  bulkOperationRunQuery(query: $query) {\r\n    bulkOperation {\r\n      rootObjectCount\r\n      partialDataUrl\r\n      completedAt\r\n      errorCode\r\n      createdAt\r\n      fileSize\r\n      status\r\n      id\r\n      query\r\n      url\r\n    },\r\n    userErrors {\r\n      code,\r\n      field,\r\n      message\r\n    }\r\n  }\r\n}";

    /// <summary>
    /// Document for bulkOperationCancel.
    /// </summary>
    public const string Cancel = "mutation bulkCancel($id: ID!) {\r\n  bulkOperationCancel(id: $id) {\r\n    bulkOperation {\r\n      rootObjectCount\r\n      partialDataUrl\r\n      completedAt\r\n      errorCode\r\n      createdAt\r\n      fileSize\r\n      status\r\n      id\r\n      query\r\n      url\r\n    },\r\n    userErrors {\r\n      code,\r\n      field,\r\n      message\r\n    }\r\n  }\r\n}";

    /// <summary>
    /// Document for bulkOperation(id).
    /// </summary>
    public const string StatusById = $"query bulkStatus($id: ID!) {{\n  bulkOperation(id: $id) {{\n{OperationFields}\n  }}\n}}";

    /// <summary>
    /// Document for currentBulkOperation(type).
    /// </summary>
    public const string CurrentByKind = $"query currentBulk($type: BulkOperationType!) {{\n  currentBulkOperation(type: $type) {{\n{OperationFields}\n  }}\n}}";
}
