using System.Linq;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model.Jobs;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.CommandBuilders;

/// <summary>
/// SQL builders for the on-demand job queue in <c>SC_Queue_ManualJobs</c>.
/// </summary>
public static class ManualJobCommandBuilder
{
    private const string ManualJobs = "[dbo].[SC_Queue_ManualJobs]";

    /// <summary>
    /// The server clock measures the age: one clock for the write and the read, and no client clock that may drift.
    /// </summary>
    private const string AgeColumn = "DATEDIFF(SECOND, [RequestedAt], GETDATE()) AS [AgeInSeconds]";

    private static readonly string[] Columns =
    {
        "JobUId",
        "JobKind",
        "ModelName",
        "ShopId",
        "ProcessingState",
        "RequestedBy",
        "RequestedAt",
        "StartedAt",
        "FinishedAt",
        "AffectedRows",
        "Message"
    };

    private static readonly string SelectColumns = string.Join(", ", Columns.Select(column => $"[{column}]"));

    private static readonly string OutputColumns = string.Join(", ", Columns.Select(column => $"INSERTED.[{column}]"));

    /// <summary>
    /// Inserts a job request into the queue.
    /// </summary>
    public static SqlQueryBuilder BuildEnqueue(ManualJobRequest request)
    {
        var builder = new SqlQueryBuilder(null);
        builder.AppendLine("INSERT INTO [dbo].[SC_Queue_ManualJobs] ([JobKind], [ModelName], [ShopId], [RequestedBy], [ProcessingState])");
        builder.AppendLine("OUTPUT INSERTED.[JobUId]");
        builder.AppendLine($"VALUES (@jobKind, @modelName, @shopId, @requestedBy, {(int)ConnectivityProcessingState.New})");
        builder.Parameters.Add("jobKind", request.JobKind);
        builder.Parameters.Add("modelName", request.ModelName);
        builder.Parameters.Add("shopId", request.ShopId);
        builder.Parameters.Add("requestedBy", request.RequestedBy);
        return builder;
    }

    /// <summary>
    /// Checks whether a job of the kind is already waiting in the queue or being processed in it.
    /// </summary>
    public static SqlQueryBuilder BuildOpenJobExists(string jobKind)
    {
        var builder = new SqlQueryBuilder(null)
            .Select("TOP 1 1")
            .From(ManualJobs)
            .AppendLine("WHERE [JobKind] = @jobKind")
            .AppendLine($"  AND [ProcessingState] IN ({(int)ConnectivityProcessingState.New}," +
                $" {(int)ConnectivityProcessingState.InProgress})");
        builder.Parameters.Add("jobKind", jobKind);
        return builder;
    }

    /// <summary>
    /// The newest jobs of the queue, their age measured on the server.
    /// </summary>
    public static SqlQueryBuilder BuildRecent(int count)
    {
        return new SqlQueryBuilder(null)
            .Select($"TOP {count} {SelectColumns}, {AgeColumn}")
            .From(ManualJobs)
            .AppendLine("ORDER BY [RequestedAt] DESC");
    }

    /// <summary>
    /// Looks for the oldest <c>Pending</c> job and sets it to <c>Processing</c> in one atomic step. The hints skip locked jobs,
    /// so concurrent workers never claim the same job.
    /// </summary>
    public static SqlQueryBuilder BuildClaimNext()
    {
        var builder = new SqlQueryBuilder(null);
        builder.AppendLine("WITH [NextJob] AS (");
        builder.AppendLine($"    SELECT TOP 1 {SelectColumns}");
        builder.AppendLine("      FROM [dbo].[SC_Queue_ManualJobs] WITH (ROWLOCK, READPAST, UPDLOCK)");
        builder.AppendLine($"     WHERE [ProcessingState] = {(int)ConnectivityProcessingState.New}");
        builder.AppendLine("     ORDER BY [RequestedAt] ASC");
        builder.AppendLine(")");
        builder.AppendLine("UPDATE [NextJob]");
        builder.AppendLine($"   SET [ProcessingState] = {(int)ConnectivityProcessingState.InProgress}");
        builder.AppendLine("     , [StartedAt] = GETDATE()");
        builder.AppendLine("OUTPUT " + OutputColumns);
        return builder;
    }

    /// <summary>
    /// Sets the job to <c>Succeeded</c> or <c>Failed</c>.
    /// </summary>
    public static SqlQueryBuilder BuildComplete(System.Guid jobUId, ManualJobExecutionResult result)
    {
        var processingState = result.IsSuccess
            ? ConnectivityProcessingState.Finished
            : ConnectivityProcessingState.Error;

        var builder = new SqlQueryBuilder(null);
        builder.AppendLine("UPDATE [dbo].[SC_Queue_ManualJobs]");
        builder.AppendLine($"   SET [ProcessingState] = {(int)processingState}");
        builder.AppendLine("     , [FinishedAt] = GETDATE()");
        builder.AppendLine("     , [AffectedRows] = @affectedRows");
        builder.AppendLine("     , [Message] = @message");
        builder.AppendLine(" WHERE [JobUId] = @jobUId");
        builder.Parameters.Add("jobUId", jobUId);
        builder.Parameters.Add("affectedRows", result.AffectedRows);
        builder.Parameters.Add("message", result.Message);
        return builder;
    }

    /// <summary>
    /// Deletes jobs whose request lies more than the retention period back.
    /// </summary>
    public static SqlQueryBuilder BuildDeleteOutdated(int retentionInDays)
    {
        var builder = new SqlQueryBuilder(null);
        builder.AppendLine("DELETE FROM [dbo].[SC_Queue_ManualJobs]");
        builder.AppendLine(" WHERE [RequestedAt] < DATEADD(DAY, -@retentionInDays, GETDATE())");
        builder.Parameters.Add("retentionInDays", retentionInDays);
        return builder;
    }
}
