namespace VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Jobs;

/// <summary>
/// Optional human-facing copy for a manual job kind.
/// </summary>
public interface IManualJobPresentation
{
    /// <summary>
    /// The manual job kind ID, e.g. ManualJobKinds.CommodityCodeImport.
    /// </summary>
    string JobKind { get; }
    /// <summary>
    /// The title of the manual job.
    /// </summary>
    string Title { get; }
    /// <summary>
    /// The description of the manual job.
    /// </summary>
    string Description { get; }
    /// <summary>
    /// Shown verbatim before queueing - the confirm gate for jobs that need human care.
    /// </summary>
    string Confirmation { get; }
}
