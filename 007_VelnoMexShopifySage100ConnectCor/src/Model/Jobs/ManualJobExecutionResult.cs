/*
 * The outcome of a manual job run, with read-only values that can be created only through Success
 * or Failure because the constructor is private.
 */
namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model.Jobs;

public sealed class ManualJobExecutionResult
{
    private ManualJobExecutionResult(bool isSuccess, int affectedRows, string message)
    {
        IsSuccess = isSuccess;
        AffectedRows = affectedRows;
        Message = message;
    }

    public bool IsSuccess { get; }

    public int AffectedRows { get; }

    public string Message { get; }

    public static ManualJobExecutionResult Success(int affectedRows, string message) => new(true, affectedRows, message);

    /// <summary>
    /// A failure always reports zero affected rows, so AffectedRows carries a count only when
    /// IsSuccess is true.
    /// </summary>
    public static ManualJobExecutionResult Failure(string message) => new(false, 0, message);
}
