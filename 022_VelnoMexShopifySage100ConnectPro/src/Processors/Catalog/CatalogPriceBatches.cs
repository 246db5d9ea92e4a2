/*
 * Picks the CatalogPrice models out of the queued transfer objects and groups them by their
 * Shopify price list id.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Catalog;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Catalog;

/// <summary>
///   Shapes the queued catalog price transfer objects into per-PriceList collections.
/// </summary>
internal static class CatalogPriceBatches
{
  public const int BatchSize = 250;

  public static IEnumerable<IGrouping<string, CatalogPrice>> GroupByPriceList(
    SortedList<int, IShopifyTransferObject> transferObjects)
  {
    // SortedList values come in ascending key order, and GroupBy keeps that order inside each
    // group. Rows with a blank price list id or Id are dropped, and ids differing only in case
    // share one group.
    return transferObjects.Values
      .Select(transferObject => transferObject.Model)
      .OfType<CatalogPrice>()
      .Where(price => !string.IsNullOrWhiteSpace(price.ShopifyPriceListId) && !string.IsNullOrWhiteSpace(price.Id))
      .GroupBy(price => price.ShopifyPriceListId, StringComparer.OrdinalIgnoreCase);
  }
}
