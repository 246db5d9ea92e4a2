using System.Collections.Generic;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Processing;

namespace VelnoMex.Shopify.Sage100Connect.Web.Models.ProcessingErrors;

/// <summary>What the index page renders: the page rows, plus a flag so the view can render a
/// clear "unavailable" notice rather than an empty table.</summary>
public sealed class ProcessingErrorsViewModel
{
    /// <summary>Always empty when <see cref="IsAvailable"/> is <see langword="false"/>; the view uses that flag, not table emptiness.</summary>
    public IReadOnlyList<IProcessingError> Errors { get; init; } = System.Array.Empty<IProcessingError>();

    /// <summary>False when processing errors cannot be read; distinguishes that case from there simply being no errors.</summary>
    public bool IsAvailable { get; init; } = true;
}
