using System.Collections.Generic;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;

namespace VelnoMex.Shopify.Sage100Connect.Web.Models.OrderImportErrors;

/// <summary>What the index page renders: the page rows, plus a flag so the view can render a
/// clear "unavailable" notice rather than an empty table when the data source cannot be reached.</summary>
public sealed class OrderImportErrorsViewModel
{
    /// <summary>Always empty when <see cref="IsAvailable"/> is <see langword="false"/>; the view uses that flag, not table emptiness.</summary>
    public IReadOnlyList<OrderImportError> Errors { get; init; } = System.Array.Empty<OrderImportError>();

    /// <summary>False when the data source failed to load; distinguishes that case from there simply being no errors.</summary>
    public bool IsAvailable { get; init; } = true;
}
