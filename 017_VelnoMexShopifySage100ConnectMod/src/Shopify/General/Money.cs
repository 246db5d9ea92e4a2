using System.Globalization;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.General;

/// <summary>
/// An amount in the shop's currency, as the *Set fields of an order carry it.
/// </summary>
public class MoneyBag
{
    public MoneyV2? ShopMoney { get; init; }
}

public class MoneyV2
{
    /// <summary>
    /// The decimal amount as the shop sends it: a string with an invariant decimal point.
    /// </summary>
    public string? Amount { get; init; }

    public string? CurrencyCode { get; init; }

    public decimal AmountDecimal =>
        decimal.TryParse(Amount, NumberStyles.Number, CultureInfo.InvariantCulture, out var value) ? value : 0m;
}
