/*
 * Turns Shopify order line items and shipping lines into ERP price values: unit and line net,
 * gross, tax, discount and undiscounted amounts, all filled into an ErpLinePrice. Both public
 * methods follow the same pattern, and the order's TaxesIncluded flag decides the direction. With
 * taxes included, the post-discount amount is gross and tax is subtracted to get net. Otherwise it
 * is net and tax is added to get gross. Private helpers sum discount allocations and tax lines,
 * treating a null list as zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Order;

namespace VelnoMex.Sage100Connect.OrderService.Model.Sdk.Helpers.Order;

/// <summary>
/// Computes the <see cref="ErpLinePrice"/> for line items and shipping lines,
/// honouring Shopify's tax-inclusive flag.
/// </summary>
public static class ErpPriceCalculator
{
    public static ErpLinePrice ComputeLineItemPrice(OrderNode order, LineItemNode line)
    {
        var result = new ErpLinePrice();

        var quantity = line.Quantity;
        // A zero or negative quantity returns an empty result, which also keeps the later
        // divisions by quantity from dividing by zero.
        if (quantity <= 0)
            return result;

        var unitOriginal = line.OriginalUnitPriceSet.ShopMoney.AmountDecimal;
        // When the original total is absent, it falls back to unit price times quantity, e.g.
        // 12.50 × 3 = 37.50.
        var lineOriginal = line.OriginalTotalSet?.ShopMoney.AmountDecimal
                          ?? unitOriginal * quantity;

        // Clamp the discount between zero and the original line total.
        var discountAmount = Math.Clamp(SumDiscountAllocations(line), 0m, lineOriginal);

        var lineAfterDiscount = lineOriginal - discountAmount;
        var taxTotal = SumLineItemTax(line);

        result.UndiscountedUnitPrice = unitOriginal;
        result.UndiscountedLineTotal = lineOriginal;
        result.DiscountAmount        = discountAmount;
        result.LineTax               = taxTotal;
        // Unit tax is left unrounded, e.g. 1.00 tax over 3 units gives 0.3333… at full decimal
        // precision.
        result.UnitTax               = taxTotal / quantity;

        if (order.TaxesIncluded)
        {
            // Shopify already includes tax in the post-discount line total.
            // Back tax out of gross to derive the ERP's net values.
            result.LineGross = lineAfterDiscount;
            // Example with taxes included, 30.00 after discount, 3.00 tax and quantity 2: gross is
            // 30.00 and 15.00, net is 27.00 and 13.50.
            result.UnitGross = lineAfterDiscount / quantity;
            result.LineNet   = result.LineGross - result.LineTax;
            result.UnitNet   = result.UnitGross - result.UnitTax;
        }
        else
        {
            // Prices exclude tax: net is the post-discount total,
            // gross = net + tax.
            result.LineNet   = lineAfterDiscount;
            result.UnitNet   = lineAfterDiscount / quantity;
            result.LineGross = result.LineNet + result.LineTax;
            result.UnitGross = result.UnitNet + result.UnitTax;
        }

        return result;
    }

    public static ErpLinePrice ComputeShippingLinePrice(OrderNode order, ShippingLineNode shipping)
    {
        // The already-discounted current price is the base, and the whole shipping line counts as
        // one unit, so unit and line values are equal.
        var gross = shipping.CurrentDiscountedPriceSet.ShopMoney.AmountDecimal;
        var taxTotal = SumTax(shipping.TaxLines);

        var result = new ErpLinePrice
        {
            UndiscountedUnitPrice = shipping.OriginalPriceSet.ShopMoney.AmountDecimal,
            UndiscountedLineTotal = shipping.OriginalPriceSet.ShopMoney.AmountDecimal,
            LineTax               = taxTotal,
            UnitTax               = taxTotal
        };
        // The discount is inferred as original minus discounted price, floored at zero so a higher
        // current price never gives a negative discount.
        result.DiscountAmount    = Math.Max(result.UndiscountedLineTotal - gross, 0m);

        if (order.TaxesIncluded)
        {
            result.UnitGross = gross;
            result.LineGross = gross;
            result.LineNet   = result.LineGross - result.LineTax;
            result.UnitNet   = result.UnitGross - result.UnitTax;
        }
        else
        {
            result.UnitNet   = gross;
            result.LineNet   = gross;
            result.LineGross = result.LineNet + result.LineTax;
            result.UnitGross = result.UnitNet + result.UnitTax;
        }

        return result;
    }

    private static decimal SumDiscountAllocations(LineItemNode line)
    {
        // Null allocations mean the line has no discount.
        if (line.DiscountAllocations is null)
            return 0m;
        decimal total = 0m;
        foreach (var allocation in line.DiscountAllocations)
            total += allocation.AllocatedAmountSet.ShopMoney.AmountDecimal;

        return total;
    }

    private static decimal SumLineItemTax(LineItemNode line)
    {
        // A non-taxable line reports zero tax even if it carries tax lines.
        if (!line.Taxable)
            return 0m;

        return SumTax(line.TaxLines);
    }

    private static decimal SumTax(List<TaxLine>? taxLines)
    {
        if (taxLines is null)
            return 0m;

        decimal total = 0m;
        foreach (var tl in taxLines)
            total += tl.PriceSet.ShopMoney.AmountDecimal;

        return total;
    }
}
