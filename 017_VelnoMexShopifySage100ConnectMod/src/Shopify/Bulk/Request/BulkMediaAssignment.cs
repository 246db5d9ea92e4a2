/*
 * Inputs for bulk product work: media to attach by original source, a product reference by id, an
 * upsert input with tags, options pairing an upsert input with optional media, and per-SKU
 * inventory settings.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Shopify.Bulk.Request;
using Newtonsoft.Json;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.Request;

public class BulkMediaAssignment
{
    public required string MediaContentType { get; init; }

    public required string OriginalSource { get; init; }

    public string? Alt { get; init; }
}

public class BulkMediaAssignmentProduct : IBulkProductUpsertInput
{
    public required string Id { get; init; }
}

public class BulkProductMediaCreateOptions
{
    public required string ProductId { get; init; }

    public required BulkMediaAssignment[] Media { get; init; }
}

public class BulkProductUpsertInput
    : Base.BaseProductInput,
        IBulkProductUpsertInput
{
    /// <summary>
    /// Defaults to an empty array, so the input never carries null tags unless a caller sets them.
    /// </summary>
    public string[] Tags { get; set; } = [];
}

public class BulkProductUpsertOptions(IBulkProductUpsertInput input)
{
    public IBulkProductUpsertInput Input { get; init; } = input;
    public BulkMediaAssignment[]? Media { get; init; }
}

public class BulkVariantInventoryItemInput
{
    public required string Sku { get; init; }
    public required bool Tracked { get; init; }

    /// <summary>
    /// Newtonsoft leaves this property out of its output when the value is null, rather than
    /// writing null.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string? CountryCodeOfOrigin { get; init; }
}
