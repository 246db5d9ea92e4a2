using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;

namespace VelnoMex.Shopify.Sage100Connect.DataTransfer.Model.Batch;

/// <inheritdoc />
public class BatchOperationResponse : IBatchOperationResponse
{
    /// <inheritdoc />
    public required bool Success { get; init; }

    /// <inheritdoc />
    public required IBatchFileStatus[] SucceededFiles { get; init; }

    /// <inheritdoc />
    public required IBatchFileStatus[] FailedFiles { get; init; }

    /// <inheritdoc />
    public required IBatchFileStatus[] WaitingFiles { get; init; }

    /// <inheritdoc />
    public bool Completed { get; init; }

    /// <summary>
    /// A batch that is still running: neither complete nor successful, with only the waiting files
    /// filled in.
    /// </summary>
    public static BatchOperationResponse Waiting(IBatchFileStatus[] waiting)
    {
        return new BatchOperationResponse
        {
            Success = false,
            Completed = false,
            WaitingFiles = waiting.ToArray(),
            SucceededFiles = [],
            FailedFiles = []
        };
    }

    /// <summary>
    /// A batch where every file succeeded, so the failed and waiting lists are empty.
    /// </summary>
    public static BatchOperationResponse Succeeded(IBatchFileStatus[] succeeded)
    {
        return new BatchOperationResponse
        {
            Success = true,
            Completed = true,
            SucceededFiles = succeeded.ToArray(),
            FailedFiles = [],
            WaitingFiles = [],
        };
    }


    /// <summary>
    /// A complete batch where some files failed, so it is not successful; FailedFiles names them.
    /// Each factory copies its input arrays, so later changes to the caller's arrays do not show up
    /// in the response.
    /// </summary>
    public static BatchOperationResponse Failed(IBatchFileStatus[] succeeded, IBatchFileStatus[] failed)
    {
        return new BatchOperationResponse
        {
            Success = false,
            Completed = true,
            SucceededFiles = succeeded.ToArray(),
            FailedFiles = failed.ToArray(),
            WaitingFiles = [],
        };
    }
}
