/*
 * Three wrappers for the cancel, run-mutation and run-query results each read their own response
 * field into a shared BulkMutationDto. Each one reports that payload's user errors through the
 * base container's UserErrors override.
 */
using System.Text.Json.Serialization;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Base;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.Response;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.General;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk;

public class BulkCancelContainerDto : BaseMutationContainerDto
{
    [JsonPropertyName("bulkOperationCancel")]
    public BulkMutationDto? BulkOperation { get; init; }

    /// <summary>
    /// The result is null when the bulkOperationCancel field is missing, so the container then
    /// reports no user errors instead of throwing.
    /// </summary>
    public override UserError[]? UserErrors => BulkOperation?.UserErrors;
}

public class BulkOperationContainerDto : BaseMutationContainerDto
{
    [JsonPropertyName("bulkOperationRunMutation")]
    public BulkMutationDto? BulkOperation { get; init; }

    public override UserError[]? UserErrors => BulkOperation?.UserErrors;
}

public class BulkQueryContainerDto : BaseMutationContainerDto
{
    [JsonPropertyName("bulkOperationRunQuery")]
    public BulkMutationDto? BulkOperation { get; init; }

    public override UserError[]? UserErrors => BulkOperation?.UserErrors;
}
