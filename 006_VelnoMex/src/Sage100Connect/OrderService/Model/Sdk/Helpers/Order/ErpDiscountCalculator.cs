using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Order;

namespace VelnoMex.Sage100Connect.OrderService.Model.Sdk.Helpers.Order;

/// <summary>
/// Rounding, label and identifier helpers for ERP discount and price values.
/// </summary>
public static class ErpDiscountCalculator
{
    /// <summary>Number of decimals used when rounding unit prices.</summary>
    private const int UnitPriceDecimals = 2;

    /// <summary>
    /// Maximum length of a discount label.
    /// </summary>
    private const int DiscountLabelMaxLength = 40;

    /// <summary>
    /// Round a unit-price value to $0.01 precision using
    /// <see cref="MidpointRounding.AwayFromZero"/> so that the result is
    /// deterministic for half-cent inputs.
    /// </summary>
    public static decimal RoundUnitPrice(decimal unitPrice)
    {
        return decimal.Round(unitPrice, UnitPriceDecimals, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Round an amount-type discount value and return its absolute value.
    /// </summary>
    public static decimal RoundDiscountAmount(decimal amount)
    {
        return Math.Abs(decimal.Round(amount, UnitPriceDecimals, MidpointRounding.AwayFromZero));
    }

    /// <summary>
    /// Truncate the descriptive label of a discount to the maximum label
    /// length. Returns the input unchanged if already within the limit.
    /// Returns empty string if null.
    /// </summary>
    public static string TruncateDiscountLabel(string? label)
    {
        if (string.IsNullOrEmpty(label))
            return label ?? string.Empty;

        return label.Length <= DiscountLabelMaxLength
            ? label
            : label[..DiscountLabelMaxLength].TrimEnd();
    }

    /// <summary>
    /// Compute a deterministic GUID for a discount type using the first
    /// 16 bytes of <c>SHA256(label.ToUpperInvariant())</c>.
    /// </summary>
    public static Guid ComputeDiscountTypeUid(string? label)
    {
        var normalized = (label ?? string.Empty).ToUpperInvariant();
        var hash = System.Security.Cryptography.SHA256.HashData(
            System.Text.Encoding.UTF8.GetBytes(normalized));
        return new Guid(hash.AsSpan(0, 16));
    }
}
