using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Jobs;

namespace VelnoMex.Shopify.Sage100Connect.Web.Models.ManualSync;

/// <summary>An extension-provided job row bundled with its derived presentation state.</summary>
public sealed class ManualJobPresentationViewModel
{
    public ManualJobPresentationViewModel(IManualJobPresentation presentation, bool isPending)
    {
        Presentation = presentation;
        IsPending = isPending;
    }

    /// <summary>The host-provided row; the view reads its state/labels/message straight from here.</summary>
    public IManualJobPresentation Presentation { get; }

    /// <summary>True when the job is still pending.</summary>
    public bool IsPending { get; }
}
