using System;
using System.Collections.Generic;
using System.Linq;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.ManualSync;

namespace VelnoMex.Shopify.Sage100Connect.Web.Models.ManualSync;

/// <summary>Parameters for the manual-sync per-record section: the models with a primary key
/// and the shop options; when <see cref="SelectedModel"/> is set, the form for that model's
/// primary key column(s) is shown.</summary>
public sealed class ManualRecordFormViewModel
{
    /// <summary>The models that expose a primary key. Empty when the scan failed; <see cref="ErrorMessage"/> explains why.</summary>
    public IReadOnlyList<ManualSyncModelKeyInfo> Models { get; init; } = Array.Empty<ManualSyncModelKeyInfo>();

    /// <summary>Shop options.</summary>
    public IReadOnlyList<ShopOption> Shops { get; init; } = Array.Empty<ShopOption>();

    /// <summary>Null when no model is selected.</summary>
    public string? SelectedModel { get; init; }

    /// <summary>The selected shop for this per-record action.</summary>
    public short SelectedShopId { get; init; }

    /// <summary>Shown instead of the per-record section when the model list could not be loaded.</summary>
    public string? ErrorMessage { get; init; }

    /// <summary>Echoes submitted column values back into the page after a validation-failure postback.</summary>
    public IReadOnlyDictionary<string, string> SubmittedValues { get; init; } =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    /// <summary>Shop id and caption pair.</summary>
    public sealed record ShopOption(short ShopId, string Caption);

    /// <summary>The <see cref="SelectedModel"/>'s primary key columns, in key order; empty when none is selected.</summary>
    public IReadOnlyList<string> KeyColumns =>
        Models.FirstOrDefault(model => model.ModelName.Equals(SelectedModel, StringComparison.OrdinalIgnoreCase))?.KeyColumns
        ?? Array.Empty<string>();
}
