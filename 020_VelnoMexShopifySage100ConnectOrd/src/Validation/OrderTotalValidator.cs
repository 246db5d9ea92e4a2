/*
 * Checks a mapped ERP order request against the Shopify order it came from, and refuses the import
 * by throwing OrderTotalMismatchException when the amounts don't reconcile. Validate runs three
 * hard checks in a fixed order. First it re-derives Shopify's own total from line items and live
 * shipping lines through ErpPriceCalculator. Next it checks that every mapped position prices as
 * unit price times quantity. Last it checks that the mapped document total matches Shopify's
 * current total. Tax is only compared afterwards and only logged, so a tax difference never blocks
 * an import that passed the three checks. The class keeps no per-order state, so one instance
 * serves every order.
 */
using VelnoMex.Sage100Connect.OrderService.Model.Sdk.Helpers.Order;
using VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Order;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Order;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Validation;

public class OrderTotalValidator
{
    /// <summary>
    /// One cent, in the shop currency, absorbs rounding on whole-order and per-position
    /// comparisons.
    /// </summary>
    private static readonly decimal Tolerance = 0.01m;
    /// <summary>
    /// Added once per mapped unit when comparing the mapped total, since each unit price may be
    /// rounded by up to half a cent.
    /// </summary>
    private static readonly decimal RoundingErrorPerUnit = 0.005m;

    private readonly ILogger<OrderTotalValidator> _logger;

    public OrderTotalValidator(ILogger<OrderTotalValidator> logger)
    {
        _logger = logger;
    }

    public void Validate(OrderNode orderNode, OrderRequest orderRequest)
    {
        var shopifyTotal = orderNode.CurrentTotalPriceSet.ShopMoney.AmountDecimal;

        // Runs before the mapping checks, so an order whose own figures don't add up is reported
        // as such rather than as a mapping deviation.
        VerifyShopifyArithmetic(orderNode, shopifyTotal);
        VerifyPositionsAreSelfConsistent(orderNode, orderRequest);
        VerifyMappedTotal(orderNode, orderRequest, shopifyTotal);

        ReportTaxDeviation(orderNode, orderRequest);
    }

    private static void VerifyShopifyArithmetic(OrderNode orderNode, decimal shopifyTotal)
    {
        var computedLinesTotal = 0m;

        // Missing line items count as none, leaving only shipping in the computed total.
        foreach (var lineItem in orderNode.LineItems?.Nodes ?? [])
        {
            computedLinesTotal += ErpPriceCalculator.ComputeLineItemPrice(orderNode, lineItem).LineGross;
        }

        var shippingTotal = SumShopifyShipping(orderNode);
        var computedTotal = computedLinesTotal + shippingTotal;
        // Positive means the recomputed amount exceeds what Shopify charged, and negative means
        // Shopify charged for something the lines don't explain.
        var deviation = computedTotal - shopifyTotal;

        if (Math.Abs(deviation) <= Tolerance)
        {
            return;
        }

        throw new OrderTotalMismatchException(
            $"Order '{orderNode.Name}' cannot be reconstructed from its line items: discounted lines total {computedLinesTotal:F2} plus shipping {shippingTotal:F2} is {computedTotal:F2} {orderNode.CurrencyCode}, " +
            $"while Shopify reports {shopifyTotal:F2} {orderNode.CurrencyCode} (deviation {deviation:F2}). The order carries an amount the import does not know about and was " +
            "not imported.");
    }

    private static void VerifyPositionsAreSelfConsistent(OrderNode orderNode, OrderRequest orderRequest)
    {
        foreach (var position in orderRequest.Positions ?? new OrderPositions())
        {
            // The ERP recomputes the position value this way, so a TotalAmount that differs by
            // more than a cent would be priced differently once imported.
            var expectedTotal = position.UnitPrice * position.Quantity;

            if (Math.Abs(position.TotalAmount - expectedTotal) <= Tolerance)
            {
                continue;
            }

            throw new OrderTotalMismatchException(
                $"Order '{orderNode.Name}', position '{position.PositionId}': the reported total {position.TotalAmount:F2} contradicts unit price {position.UnitPrice} times " +
                $"quantity {position.Quantity} ({expectedTotal:F2}), which is what the ERP prices the position at. Order not imported.");
        }
    }

    private static void VerifyMappedTotal(OrderNode orderNode, OrderRequest orderRequest, decimal shopifyTotal)
    {
        var positionsTotal = 0m;
        var positionQuantity = 0;

        foreach (var position in orderRequest.Positions ?? new OrderPositions())
        {
            // When prices are net, TotalAmount excludes tax, so the position's tax is added to
            // compare against Shopify's gross total.
            positionsTotal += orderRequest.IsGrossPrice
                ? position.TotalAmount
                : position.TotalAmount + position.TaxAmount;
            // Negative quantities add nothing to the tolerance.
            positionQuantity += Math.Max(position.Quantity, 0);
        }

        var shippingTotal = orderRequest.ShippingCosts?.GrossAmount ?? 0m;
        var surchargeTotal = orderRequest.Surcharges?.Sum(surcharge => surcharge.GrossAmount) ?? 0m;
        // Document-level discounts are subtracted, while shipping and surcharges are added at
        // their gross amounts.
        var documentDiscounts = orderRequest.Discounts?.Sum(discount => discount.Value) ?? 0m;
        var mappedTotal = positionsTotal + shippingTotal + surchargeTotal - documentDiscounts;

        // For example, positions with quantities 3 and 1 give 0.01 + 0.005 * 4 = 0.03, so a
        // deviation of 0.02 passes and 0.04 throws.
        var tolerance = Tolerance + (RoundingErrorPerUnit * positionQuantity);
        var deviation = mappedTotal - shopifyTotal;

        if (Math.Abs(deviation) <= tolerance)
        {
            return;
        }

        throw new OrderTotalMismatchException(
            $"Order '{orderNode.Name}' does not add up: the mapped document totals {mappedTotal:F2} {orderNode.CurrencyCode} (positions {positionsTotal:F2}, shipping {shippingTotal:F2}, " +
            $"surcharges {surchargeTotal:F2}, document discounts {documentDiscounts:F2}), while Shopify reports {shopifyTotal:F2} {orderNode.CurrencyCode} (deviation {deviation:F2}, " +
            $"tolerated {tolerance:F2}). Order not imported.");
    }

    private void ReportTaxDeviation(OrderNode orderNode, OrderRequest orderRequest)
    {
        // Only position and shipping tax are summed, so tax on surcharges is not part of the
        // mapped figure.
        var mappedTax = (orderRequest.Positions ?? new OrderPositions()).Sum(position => position.TaxAmount) +
                        (orderRequest.ShippingCosts?.TaxAmount ?? 0m);
        var shopifyTax = orderNode.CurrentTotalTaxSet.ShopMoney.AmountDecimal;
        var taxDeviation = mappedTax - shopifyTax;

        if (Math.Abs(taxDeviation) <= Tolerance)
        {
            return;
        }

        _logger.LogWarning(
            "Tax of order {OrderName} deviates: mapped {MappedTax} against {ShopifyTax} reported by Shopify (deviation {Deviation}). The order is imported nonetheless.",
            orderNode.Name,
            mappedTax,
            shopifyTax,
            taxDeviation);
    }

    private static decimal SumShopifyShipping(OrderNode orderNode)
    {
        var total = 0m;

        foreach (var shippingLine in orderNode.ShippingLines?.Nodes ?? [])
        {
            // Removed shipping lines are skipped, so they don't inflate the recomputed total.
            if (shippingLine.IsRemoved)
            {
                continue;
            }

            total += ErpPriceCalculator.ComputeShippingLinePrice(orderNode, shippingLine).LineGross;
        }

        return total;
    }
}
