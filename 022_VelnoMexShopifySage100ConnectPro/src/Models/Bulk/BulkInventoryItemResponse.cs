/*
 * Models the result of a Shopify inventorySetQuantities bulk mutation. Newtonsoft.Json builds it
 * as immutable objects through JsonConstructor primary constructors. The top-level response offers
 * two checks: one says whether the payload arrived at all, and the other says whether it arrived
 * without user errors. It also joins any user errors into a single message. InventorySetQuantities
 * holds the adjustment group and the error list, and the group holds the reason, the reference URI
 * and the per-quantity changes.
 */
using Newtonsoft.Json;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;
using System.Collections.Generic;
using System.Linq;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Models.Bulk;

public class BulkInventoryItemResponse : IBulkOperationModel
{
    public string ModelName => "InventoryItem";

    /// <summary>
    /// True only when the payload was deserialized and it reports no user errors, so a present
    /// payload carrying one error gives false.
    /// </summary>
    public bool Success { get => InventorySetQuantities != null && InventorySetQuantities.UserErrors.IsNullOrEmpty(); }
    /// <summary>
    /// Looser than Success: this is true whenever the payload deserialized, even if it carries user
    /// errors.
    /// </summary>
    public bool DeserializedSuccess { get => InventorySetQuantities != null; }

    [JsonProperty("inventorySetQuantities")]
    public InventorySetQuantities InventorySetQuantities { get; init; }

    public string? GetErrorMessages()
    {
        // A missing payload makes the conditional chain yield null, which ?? turns into true, so
        // null is returned both when there is no payload and when there are no errors.
        if (InventorySetQuantities?.UserErrors.IsNullOrEmpty() ?? true)
        {
            return null;
        }
        // Each error's ToString text is joined with a comma and a space, so errors rendering as
        // "a" and "b" give "a, b".
        var errorMessages = InventorySetQuantities.UserErrors.Select(x => x.ToString()).ToArray();
        return string.Join(", ", errorMessages);
    }
}

/// <summary>
/// JsonConstructor on the primary constructor lets Newtonsoft.Json fill the get-only properties
/// from the matching JSON names.
/// </summary>
[method: JsonConstructor]
public class InventorySetQuantities(
    [JsonProperty("inventoryAdjustmentGroup")] InventoryAdjustmentGroup inventoryAdjustmentGroup,
    [JsonProperty("userErrors")] List<UserError> userErrors)
{
    [JsonProperty("inventoryAdjustmentGroup")]
    public InventoryAdjustmentGroup InventoryAdjustmentGroup { get; } = inventoryAdjustmentGroup;

    [JsonProperty("userErrors")]
    public IReadOnlyList<UserError> UserErrors { get; } = userErrors;
}

[method: JsonConstructor]
public class InventoryAdjustmentGroup(
    [JsonProperty("reason")] string reason,
    [JsonProperty("referenceDocumentUri")] string referenceDocumentUri,
    [JsonProperty("changes")] List<Change> changes)
{
    [JsonProperty("reason")]
    public string Reason { get; } = reason;

    [JsonProperty("referenceDocumentUri")]
    public string ReferenceDocumentUri { get; } = referenceDocumentUri;

    [JsonProperty("changes")]
    public IReadOnlyList<Change> Changes { get; } = changes;
}

/// <summary>
/// Delta and quantityAfterChange are nullable, so values absent from the JSON stay null rather than
/// becoming 0.
/// </summary>
[method: JsonConstructor]
public class Change(
    [JsonProperty("name")] string name,
    [JsonProperty("delta")] int? delta,
    [JsonProperty("quantityAfterChange")] int? quantityAfterChange)
{
    [JsonProperty("name")]
    public string Name { get; } = name;

    [JsonProperty("delta")]
    public int? Delta { get; } = delta;

    [JsonProperty("quantityAfterChange")]
    public int? QuantityAfterChange { get; } = quantityAfterChange;
}
