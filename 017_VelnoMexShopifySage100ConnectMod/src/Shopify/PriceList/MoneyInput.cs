/*
 * Pairs a money amount, kept as text rather than a number, with its currency code.
 */
namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.PriceList;
public record MoneyInput(string Amount, string CurrencyCode);
