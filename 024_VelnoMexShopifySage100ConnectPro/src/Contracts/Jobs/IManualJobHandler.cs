using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model.Jobs;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Jobs;

/// <summary>
/// One executor per manual job kind.
/// </summary>
public interface IManualJobHandler
{
    IReadOnlyList<string> JobKinds { get; }

    Task<ManualJobExecutionResult> ExecuteAsync(ManualJobRow job, CancellationToken cancellationToken);
}
