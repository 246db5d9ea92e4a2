/*
 * Line items and shipping lines of an order as the order query returns them, each with its prices,
 * discounts and taxes. LineItemNode nests the custom attribute, variant, group, tax line and
 * discount allocation types. ShippingLineNode reuses TaxLine, so a tax line reads the same on
 * goods and on shipping. Amounts arrive as MoneyBag values. Number and boolean fields fall back to
 * 0 or false when a response leaves them out.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.General;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Order;

public class LineItemNode
{
    public string? Id { get; init; }
    public string? Name { get; init; }
    public string? Sku { get; init; }
    /// <summary>
    /// Quantity and CurrentQuantity are read separately, and both are plain ints, so an omitted
    /// value reads as 0 rather than null.
    /// </summary>
    public int Quantity { get; init; }
    public int CurrentQuantity { get; init; }
    public List<CustomAttributeDto>? CustomAttributes { get; init; }
    public bool IsGiftCard { get; init; }
    public MoneyBag? OriginalUnitPriceSet { get; init; }
    public MoneyBag? OriginalTotalSet { get; init; }
    public List<DiscountAllocationDto>? DiscountAllocations { get; init; }
    public MoneyBag? DiscountedUnitPriceAfterAllDiscountsSet { get; init; }
    public BaseDto? Product { get; init; }
    public LineItemVariantDto? Variant { get; init; }
    public bool Taxable { get; init; }
    public List<TaxLine>? TaxLines { get; init; }
    /// <summary>
    /// This stays null for a line that the response sends without a group.
    /// </summary>
    public LineItemGroupDto? LineItemGroup { get; init; }
}

public class CustomAttributeDto
{
    public string? Key { get; init; }
    public string? Value { get; init; }
}

public class LineItemVariantDto
{
    public string? Id { get; init; }

    /// <summary>
    /// Today's price of the variant as the shop sends it (a decimal string).
    /// </summary>
    public string? Price { get; init; }
}

public class LineItemGroupDto
{
    public string? Id { get; init; }
    public string? Title { get; init; }
    public int Quantity { get; init; }
    public string? ProductId { get; init; }
    public string? VariantId { get; init; }
    public string? VariantSku { get; init; }
}

public class TaxLine
{
    /// <summary>
    /// The rate is a decimal, while the tax amount itself sits in PriceSet.
    /// </summary>
    public decimal Rate { get; init; }
    public string? Title { get; init; }
    public MoneyBag? PriceSet { get; init; }
}

public class DiscountAllocationDto
{
    /// <summary>
    /// One allocation pairs the amount taken off this line with the discount application it came
    /// from.
    /// </summary>
    public MoneyBag? AllocatedAmountSet { get; init; }
    public DiscountApplicationDto? DiscountApplication { get; init; }
}

public class DiscountApplicationDto
{
    public string? AllocationMethod { get; init; }
    public string? TargetSelection { get; init; }
    public string? TargetType { get; init; }
    public string? Code { get; init; }
    public string? Title { get; init; }
    public string? Description { get; init; }
}

public class ShippingLineNode
{
    public string? Id { get; init; }
    public string? Title { get; init; }
    public MoneyBag? OriginalPriceSet { get; init; }
    public MoneyBag? CurrentDiscountedPriceSet { get; init; }
    public MoneyBag? DiscountedPriceSet { get; init; }
    /// <summary>
    /// A removed shipping line is still returned, flagged here, so readers must check this flag
    /// themselves.
    /// </summary>
    public bool IsRemoved { get; init; }
    public List<TaxLine>? TaxLines { get; init; }
}
