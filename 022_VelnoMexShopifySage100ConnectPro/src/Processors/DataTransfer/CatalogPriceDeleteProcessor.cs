/*
 * Handles Delete transfers in which every queued object is a CatalogPrice. It groups the objects
 * by price list and removes the listed variants' fixed prices from each list in batches through
 * the shop's price list client, logging how many were removed.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using VelnoMex.Shopify.Sage100Connect.DataTransfer.Sdk.Contracts.TransferProcessors;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Catalog;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataTransfer;

/// <summary>
/// Removes the fixed prices of variants that have no catalog price any more, so they fall back to the
/// rules of their price lists.
/// </summary>
internal class CatalogPriceDeleteProcessor(IGraphQLClientFactory clientFactory, ILogger<CatalogPriceDeleteProcessor> logger) : ITransferProcessor
{
    public Task<bool> CanHandleAsync(string modelName, CrudOperationType operationType, ConnectivityProcessingState processingState, SortedList<int, IShopifyTransferObject> transferObject)
    {
        // All over an empty list is true, so for an empty batch only the Delete check decides.
        return Task.FromResult(operationType == CrudOperationType.Delete
            && transferObject.All(x => x.Value.ModelName.Equals(CatalogPriceTransferProcessor.CatalogPriceModelName, StringComparison.OrdinalIgnoreCase)));
    }

    public async Task<ITransferResult> ProcessAsync(short shopId, string modelName, CrudOperationType crudOperationType, ConnectivityProcessingState processingState, CrudOperationType operationType, SortedList<int, IShopifyTransferObject> transferObjects)
    {
        var client = clientFactory.GetPriceListClient(shopId);

        foreach (var priceList in CatalogPriceBatches.GroupByPriceList(transferObjects))
        {
            // Variant ids are de-duplicated with case-sensitive ordinal comparison, so two rows
            // for the same variant in one list cause a single removal.
            var variantIds = priceList.Select(price => price.Id).Distinct(StringComparer.Ordinal).ToArray();
            // Exceptions from RemoveAsync are not caught here, so a failure ends the loop and
            // later price lists are not processed.
            var removed = await CatalogPriceDelivery.RemoveAsync(client, priceList.Key, variantIds, CatalogPriceBatches.BatchSize, CancellationToken.None);

            logger.LogDebug("Removed {Removed} of {Count} fixed price(s) from price list {PriceListId} (shop {ShopId}).", removed, variantIds.Length, priceList.Key, shopId);
        }

        // Success is returned with an empty list, whatever number of prices was actually removed.
        return TransferResult.Success([]);
    }
}
