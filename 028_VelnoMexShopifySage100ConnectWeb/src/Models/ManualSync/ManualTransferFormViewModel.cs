using System;
using System.Collections.Generic;
using System.Linq;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model.Jobs;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.ManualSync;

namespace VelnoMex.Shopify.Sage100Connect.Web.Models.ManualSync;

/// <summary>Parameters for the bulk transfer section of the manual sync transfer page.</summary>
public sealed class ManualTransferFormViewModel
{
    const short UnknownState = 0;
    const short RunningState = 2;
    const short ReadyState = 3;
    const short FailedState = 4;

    /// <summary>Models offered for a whole-model transfer; empty when the scan failed.</summary>
    public IReadOnlyList<ManualSyncModelKeyInfo> Models { get; init; } = Array.Empty<ManualSyncModelKeyInfo>();

    /// <summary>Shop options.</summary>
    public IReadOnlyList<ManualSyncShopRow> Shops { get; init; } = Array.Empty<ManualSyncShopRow>();

    /// <summary>Manual-transfer jobs; <see cref="Preview"/>/<see cref="LastTransfer"/> are selected
    /// from it for the shown model/shop.</summary>
    public IReadOnlyList<ManualJobRow> Jobs { get; set; } = Array.Empty<ManualJobRow>();

    /// <summary>Age after which a preview's counts are treated as stale.</summary>
    static readonly TimeSpan PreviewFreshness = TimeSpan.FromHours(1);

    /// <summary>Sml model transfers need shared metaobject setup before relationship rows can
    /// resolve references.</summary>
    public static IReadOnlyList<string> MetaobjectTransferOrder =>
    [
        nameof(VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Sml.SmlCategory),
        nameof(VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Sml.SmlCharacteristic),
        nameof(VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Sml.SmlValue),
        nameof(VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Sml.SmlProductAssignment)
    ];

    /// <summary>Jobs of the given kind for the shown model/shop.</summary>
    IEnumerable<ManualJobRow> ForSelection(string jobKind) => Jobs.Where(job =>
        job.JobKind.Equals(jobKind, StringComparison.OrdinalIgnoreCase)
        && string.Equals(job.ModelName, SelectedModel, StringComparison.OrdinalIgnoreCase)
        && (int?)job.ShopId == SelectedShopId);

    static bool IsPending(ManualJobRow job) =>
        job.ProcessingState == UnknownState
        || job.ProcessingState == RunningState;

    static bool IsFailed(ManualJobRow job) => job.ProcessingState == FailedState;

    public string? SelectedModel { get; init; }

    /// <summary>Echoed back as the operator selected it.</summary>
    public short SelectedShopId { get; init; }

    /// <summary>The latest ready preview for the shown (model, shop).</summary>
    public ManualJobRow? Preview => ForSelection("TransferAllPreview")
        .FirstOrDefault(job => job.ProcessingState == ReadyState);

    /// <summary>Whether a preview request for the shown (model, shop) is still pending.</summary>
    public bool IsPreviewPending => ForSelection("TransferAllPreview").Any(IsPending);

    /// <summary>The failed preview for the (model, shop) when no preview is pending or ready.</summary>
    public ManualJobRow? FailedPreview => IsPreviewPending || Preview is not null
        ? null
        : ForSelection("TransferAllPreview").FirstOrDefault(IsFailed);

    /// <summary>Whether a transfer request for the shown (model, shop) is still pending.</summary>
    public bool IsTransferPending => ForSelection("TransferAll").Any(IsPending);

    /// <summary>The first transfer request for the shown (model, shop) that is no longer pending.</summary>
    public ManualJobRow? LastTransfer => ForSelection("TransferAll").FirstOrDefault(job => !IsPending(job));

    /// <summary>Whether <see cref="LastTransfer"/> failed.</summary>
    public bool HasTransferFailed => LastTransfer is not null && IsFailed(LastTransfer);

    /// <summary>True while a preview or transfer is pending.</summary>
    public bool IsWaitingForConnector => IsPreviewPending || IsTransferPending;

    /// <summary>The shown preview is too old to trust its counts.</summary>
    public bool IsPreviewStale => Preview?.AgeInSeconds > PreviewFreshness.TotalSeconds;

    public bool CanStartTransfer => Preview is not null && !IsTransferPending;

    public bool NeedsMetaobjectDefinitions =>
        SelectedModel?.StartsWith("Sml", StringComparison.OrdinalIgnoreCase) == true;
}
