/*
 * Handles every non-Delete transfer in which all objects are CatalogPrice, as the counterpart of
 * CatalogPriceDeleteProcessor. It groups the objects by price list and filters each group's rows.
 * It sends them in batches, and a push failure on one list does not stop the next list. Failures
 * collected across lists are merged into one ShopifyError result, while a run with no failures
 * returns success.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using VelnoMex.Shopify.Sage100Connect.DataTransfer.Sdk.Contracts.TransferProcessors;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.PriceList;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Catalog;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataTransfer;

/// <summary>
/// Writes the catalog prices of the queued variants as fixed prices of their price lists, one price list
/// after the other. A price whose Sage currency differs from the price list's is not written.
/// </summary>
internal class CatalogPriceTransferProcessor(IGraphQLClientFactory clientFactory, ILogger<CatalogPriceTransferProcessor> logger) : ITransferProcessor
{
    /// <summary>
    /// The delete processor uses this name too, so both processors match the same model.
    /// </summary>
    internal const string CatalogPriceModelName = "CatalogPrice";

    public Task<bool> CanHandleAsync(string modelName, CrudOperationType operationType, ConnectivityProcessingState processingState, SortedList<int, IShopifyTransferObject> transferObject)
    {
        return Task.FromResult(operationType != CrudOperationType.Delete
            && transferObject.All(x => x.Value.ModelName.Equals(CatalogPriceModelName, StringComparison.OrdinalIgnoreCase)));
    }

    public async Task<ITransferResult> ProcessAsync(short shopId, string modelName, CrudOperationType crudOperationType, ConnectivityProcessingState processingState, CrudOperationType operationType, SortedList<int, IShopifyTransferObject> transferObjects)
    {
        var client = clientFactory.GetPriceListClient(shopId);
        // Failures are collected here instead of being rethrown, so every price list is attempted.
        var failures = new List<CatalogPricePushException>();

        foreach (var priceList in CatalogPriceBatches.GroupByPriceList(transferObjects))
        {
            // Rows with no price or no currency code are dropped silently; a currency mismatch is
            // dropped with a warning.
            var prices = priceList
                .Where(price => price.Price.HasValue && !string.IsNullOrWhiteSpace(price.CurrencyCode))
                .Where(price => IsCurrencyMatching(price.SageCurrencyCode, price.CurrencyCode!, priceList.Key, shopId))
                .Select(price => new PriceListFixedPriceInput(price.Id, price.Price!.Value, price.CompareAtPrice, price.CurrencyCode!))
                .ToArray();

            try
            {
                // Only CatalogPricePushException is caught; any other exception ends the loop and
                // the method.
                await CatalogPriceDelivery.SendAsync(client, priceList.Key, prices, CatalogPriceBatches.BatchSize, CancellationToken.None);
            }
            catch (CatalogPricePushException failure)
            {
                failures.Add(failure);
            }
        }

        if (failures.Count == 0)
        {
            return TransferResult.Success([]);
        }

        // All collected failures are merged into one, and its message and user errors form the
        // error text.
        var combined = CatalogPriceDelivery.Combine(failures);

        return TransferResult.Error(ProcessingErrorType.ShopifyError, $"{combined.Message} {combined.UserErrors}", combined);
    }

    private bool IsCurrencyMatching(string? sageCurrencyCode, string currencyCode, string priceListId, short shopId)
    {
        // A missing Sage currency counts as a match. Only the Sage side is trimmed and case is
        // ignored, so " eur" matches "EUR".
        if (string.IsNullOrWhiteSpace(sageCurrencyCode) || sageCurrencyCode.Trim().Equals(currencyCode, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        logger.LogWarning("Catalog price not written to price list {PriceListId} (shop {ShopId}): Sage currency '{SageCurrency}' does not match the price list currency '{Currency}'.",
            priceListId, shopId, sageCurrencyCode, currencyCode);
        // A mismatched price is logged and left out; it does not count as a failure.
        return false;
    }
}
