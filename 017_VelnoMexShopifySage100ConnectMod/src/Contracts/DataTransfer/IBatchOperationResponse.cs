/*
 * Batch outcome that sorts files into three arrays (succeeded, failed, waiting); Completed is
 * read-only while the other members are init-only.
 */
namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;

public interface IBatchOperationResponse
{
    bool Completed { get; }
    bool Success { get; init; }
    IBatchFileStatus[] SucceededFiles { get; init; }
    IBatchFileStatus[] FailedFiles { get; init; }
    IBatchFileStatus[] WaitingFiles { get; init; }
}
