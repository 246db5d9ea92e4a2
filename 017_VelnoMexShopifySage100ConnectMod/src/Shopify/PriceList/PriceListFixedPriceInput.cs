/*
 * Fixed price for one variant, held as decimals unlike MoneyInput; CompareAtAmount may be null.
 */
namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.PriceList;
public record PriceListFixedPriceInput(string VariantId, decimal Amount, decimal? CompareAtAmount, string CurrencyCode);
