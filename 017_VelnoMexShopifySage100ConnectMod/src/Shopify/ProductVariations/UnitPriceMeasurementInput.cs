/*
 * Holds a unit price measure: a fractional quantity and unit, against a whole-number reference
 * value and unit.
 */
namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.ProductVariations;
public record UnitPriceMeasurementInput(double QuantityValue, string QuantityUnit, int ReferenceValue, string ReferenceUnit);
