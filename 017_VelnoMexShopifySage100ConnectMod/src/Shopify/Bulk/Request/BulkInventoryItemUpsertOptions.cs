namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.Request;

/// <summary>
/// Represents the parameters for one inventory item step of a bulk
/// inventory operation.
/// </summary>
/// <param name="InventoryItemId">
/// The globally unique identifier of the inventory item,
/// e.g. <c>gid://shopify/InventoryItem/123456789</c>.
/// </param>
/// <param name="LocationId">
/// The globally unique identifier of the location where the item is stocked,
/// e.g. <c>gid://shopify/Location/987654321</c>.
/// </param>
/// <param name="Quantity">
/// The quantity for the inventory item at the given location.
/// </param>
public record BulkInventoryItemUpsertOptions(string InventoryItemId, string LocationId, int Quantity);
