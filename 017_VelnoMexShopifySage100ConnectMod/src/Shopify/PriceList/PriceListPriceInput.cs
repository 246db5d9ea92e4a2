namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.PriceList;

using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

/// <summary>The fixed price input record for updating SKU-level pricing in a price list.</summary>
/// <param name="VariantId">The Shopify variant identifier (GID) to set the fixed price for.</param>
/// <param name="Price">The fixed price to set for the specified variant in this price list.</param>
/// <param name="CompareAtPrice">The compare-at price for the variant, displayed as a strikethrough price. Always serialized, including when <see langword="null"/> to clear an existing compare-at price.</param>
public record PriceListPriceInput(
    string VariantId,
    MoneyInput Price,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    MoneyInput? CompareAtPrice
);
