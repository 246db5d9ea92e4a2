using System;
using System.Collections.Generic;
using System.Linq;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Runtime;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model.Jobs;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.ManualSync;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Jobs;

namespace VelnoMex.Shopify.Sage100Connect.Web.Models.ManualSync;

/// <summary>Everything the Manual Sync page shows on open.</summary>
public sealed class ManualSyncPageViewModel
{
    public IReadOnlyList<ManualSyncTargetViewModel> Targets { get; init; } =
        Array.Empty<ManualSyncTargetViewModel>();

    /// <summary>True when a target's tracking window has been lost; drives the warning banner
    /// on the Manual Sync page.</summary>
    public bool HasLostTrackingWindow => Targets.Any(target => target.Row.IsTrackingWindowLost);

    public IReadOnlyList<OrderStatusBacklogRow> OrderStatusBacklog { get; init; } =
        Array.Empty<OrderStatusBacklogRow>();

    public IReadOnlyList<ManualQueueStatusRow> QueueStatus { get; init; } = Array.Empty<ManualQueueStatusRow>();

    /// <summary>Full job log.</summary>
    public IReadOnlyList<ManualJobRow> Jobs { get; init; } = Array.Empty<ManualJobRow>();

    /// <summary>Extension-provided job-log rows, already wrapped into
    /// <see cref="ManualJobPresentationViewModel"/>; empty when the host exposes none.</summary>
    public IReadOnlyList<ManualJobPresentationViewModel> ExtensionJobs { get; init; } =
        Array.Empty<ManualJobPresentationViewModel>();

    /// <summary>Shop selector options.</summary>
    public IReadOnlyList<ManualSyncShopRow> Shops { get; init; } = Array.Empty<ManualSyncShopRow>();

    public bool HasOpenOrderImport { get; init; }

    public bool DatabaseReachable { get; init; }

    /// <summary>Current <see cref="ConnectorRunState"/> for the not-started banner.</summary>
    public ConnectorRunState ConnectorState { get; init; }

    public string? ErrorMessage { get; init; }
}
