/*
 * Staged upload reply listing the targets it was given.
 */
namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Shopify.Bulk.Response;

public interface IStagedUploadResponse
{
    IStagedUploadTarget[] StagedTargets { get; }
}
