using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.PriceList;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Catalog;

/// <summary>
///   Turns the rows of the variant/price repository into the fixed price inputs of one
///   PriceList, classified the same way for the initial sync and for the detail rebuild.
///
///   The classifications are kept apart: transferable rows become fixed prices, rows whose
///   variant is missing in Shopify and rows without a Sage record are only counted, and rows
///   without a Sage price are skipped.
/// </summary>
internal sealed class CatalogPriceCollector
{
  private readonly string _currencyCode;
  private readonly List<PriceListFixedPriceInput> _prices = [];
  private int _variantsMissingInShop;
  private int _variantsWithoutSagePrice;

  public CatalogPriceCollector(string currencyCode)
  {
    _currencyCode = currencyCode;
  }

  public void Add(IEnumerable<MarketVariantPrice> variantPrices)
  {
    foreach (var variantPrice in variantPrices)
    {
      switch (variantPrice.State)
      {
        case CatalogPriceRowState.Transferable:
          AddTransferable(variantPrice);
          break;
        case CatalogPriceRowState.VariantMissingInShop:
          _variantsMissingInShop++;
          break;
        case CatalogPriceRowState.PriceMissingInSage:
          _variantsWithoutSagePrice++;
          break;
        case CatalogPriceRowState.VariantArticleBaseRow:
          break;
      }
    }
  }

  public CatalogPriceCollection Build()
  {
    return new CatalogPriceCollection(_prices, _variantsMissingInShop, _variantsWithoutSagePrice);
  }

  private void AddTransferable(MarketVariantPrice variantPrice)
  {
    if (string.IsNullOrWhiteSpace(variantPrice.VariantShopifyId) || variantPrice.Price is null)
    {
      throw new InvalidOperationException(
        "A catalog price row reported itself transferable without carrying both a variant id and a price. " +
        "GetVariantPricesAsync must not return that combination.");
    }

    _prices.Add(new PriceListFixedPriceInput(
      variantPrice.VariantShopifyId,
      variantPrice.Price.Value,
      variantPrice.CompareAtPrice,
      _currencyCode));
  }
}
