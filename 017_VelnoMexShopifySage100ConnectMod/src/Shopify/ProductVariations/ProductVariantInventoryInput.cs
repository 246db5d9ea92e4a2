/*
 * Immutable record giving a stock quantity for one named item at one location.
 */
namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.ProductVariations;
public record ProductVariantInventoryInput(string Name, string LocationId, int Quantity);
