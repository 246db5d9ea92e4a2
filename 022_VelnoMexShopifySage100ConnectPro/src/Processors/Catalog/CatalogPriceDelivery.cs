using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.PriceList;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Exceptions;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Catalog;

/// <summary>
///   Writes one PriceList's prices in batches.
///
///   priceListFixedPricesAdd does not always report the entries it refused through its
///   userErrors, so every batch is also checked against the prices Shopify returned as
///   accepted. Both the thrown and the silent path are reported.
/// </summary>
internal static class CatalogPriceDelivery
{
  private const string PriceNotFixedCode = "PRICE_NOT_FIXED";

  public static async Task SendAsync(
    IPriceListClient client,
    string priceListId,
    IReadOnlyCollection<PriceListFixedPriceInput> prices,
    int batchSize,
    CancellationToken cancellationToken)
  {
    var failures = new List<CatalogPricePushException>();

    foreach (var batch in prices.Chunk(batchSize))
    {
      try
      {
        await SendBatchAsync(client, priceListId, batch, cancellationToken);
      }
      catch (CatalogPricePushException failure)
      {
        failures.Add(failure);
      }
    }

    if (failures.Count > 0)
    {
      throw Combine(failures);
    }
  }

  /// <summary>
  ///   Deletes fixed prices from a PriceList in batches and reports how many were there to
  ///   delete.
  ///
  ///   priceListFixedPricesDelete refuses a variant whose price is NOT a fixed price
  ///   ('Price of variant "..." is not fixed in this price list.'). That is the everyday case
  ///   here, so a batch that finds nothing left to remove is not a failure - unlike the add
  ///   path, where a refused price IS one.
  /// </summary>
  public static async Task<int> RemoveAsync(
    IPriceListClient client,
    string priceListId,
    IReadOnlyCollection<string> variantIds,
    int batchSize,
    CancellationToken cancellationToken)
  {
    var removed = 0;

    foreach (var batch in variantIds.Chunk(batchSize))
    {
      try
      {
        var result = await client.RemoveFixedPricesAsync(priceListId, batch, cancellationToken);

        removed += result?.PriceListFixedPricesDelete?.DeletedFixedPriceVariantIds?.Count ?? 0;
      }
      catch (ShopifyApiException exception) when (IsNothingLeftToRemove(exception))
      {
        removed += CountRemoved(exception.GetPayload<PriceListFixedPricesDeleteDto>());
      }
    }

    return removed;
  }

  private static int CountRemoved(PriceListFixedPricesDeleteDto? result)
  {
    return result?.PriceListFixedPricesDelete?.DeletedFixedPriceVariantIds?.Count ?? 0;
  }

  public static bool IsNothingLeftToRemove(ShopifyApiException exception)
  {
    var userErrors = exception.GetPayload<PriceListFixedPricesDeleteDto>()?.UserErrors;

    return userErrors is { Length: > 0 }
      && userErrors.All(error =>
           string.Equals(error.Code, PriceNotFixedCode, StringComparison.OrdinalIgnoreCase));
  }

  internal static string[] FindRejectedVariants(
    IReadOnlyCollection<PriceListFixedPriceInput> batch,
    PriceListFixedPricesAddDto result)
  {
    var accepted = result.PriceListFixedPricesAdd?.Prices;

    if (accepted is null)
    {
      return [];
    }

    var acceptedIds = accepted
      .Select(price => price.Variant?.Id)
      .Where(id => !string.IsNullOrWhiteSpace(id))
      .ToHashSet(StringComparer.Ordinal);

    return batch
      .Select(price => price.VariantId)
      .Where(variantId => !acceptedIds.Contains(variantId))
      .ToArray();
  }

  internal static CatalogPricePushException Combine(IReadOnlyCollection<CatalogPricePushException> failures)
  {
    if (failures.Count == 1)
    {
      return failures.First();
    }

    var userErrors = failures
      .Select(failure => failure.UserErrors)
      .Where(errors => !string.IsNullOrWhiteSpace(errors))
      .Distinct();

    return new CatalogPricePushException(
      failures.Sum(failure => failure.PriceCount),
      failures.SelectMany(failure => failure.RejectedVariantIds).Distinct().ToArray(),
      string.Join(Environment.NewLine, userErrors));
  }

  private static async Task SendBatchAsync(
    IPriceListClient client,
    string priceListId,
    IReadOnlyCollection<PriceListFixedPriceInput> batch,
    CancellationToken cancellationToken)
  {
    PriceListFixedPricesAddDto result;

    try
    {
      result = await client.AddFixedPricesAsync(priceListId, batch, cancellationToken);
    }
    catch (ShopifyApiException exception)
    {
      throw new CatalogPricePushException(batch.Count, [], exception.UserErrors, exception);
    }

    var rejected = FindRejectedVariants(batch, result);

    if (rejected.Length == 0)
    {
      return;
    }

    throw new CatalogPricePushException(batch.Count, rejected, result.GetUserMessages());
  }
}

/// <summary>
///   One add-batch Shopify did not write in full (or refused outright).
/// </summary>
internal sealed class CatalogPricePushException : Exception
{
  public CatalogPricePushException(
    int priceCount,
    IReadOnlyCollection<string> rejectedVariantIds,
    string? userErrors,
    Exception? innerException = null)
    : base($"Shopify did not write {rejectedVariantIds.Count} of {priceCount} catalog fixed price(s).", innerException)
  {
    PriceCount = priceCount;
    RejectedVariantIds = rejectedVariantIds;
    UserErrors = userErrors;
  }

  public int PriceCount { get; }

  public IReadOnlyCollection<string> RejectedVariantIds { get; }

  public string? UserErrors { get; }
}
