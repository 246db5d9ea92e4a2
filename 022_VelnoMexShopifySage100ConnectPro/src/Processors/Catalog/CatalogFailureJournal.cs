using System.Text;

using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Processing;

using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Catalog;

/// <summary>
///   Records catalog price failures in the shop's processing error list, and clears the
///   failure again once its catalog pushes cleanly.
///
///   A catalog is keyed by CatalogKey, so the existing (CatalogPrice, ShopId, ErpPrimaryKey)
///   lookups are reused unchanged.
/// </summary>
internal sealed class CatalogFailureJournal
{
  private const int MaxNamedVariants = 10;

  private readonly Lazy<IProcessingErrorContext> _processingErrorContext;
  private readonly ILogger _logger;

  public CatalogFailureJournal(
    Lazy<IProcessingErrorContext> processingErrorContext,
    ILogger logger)
  {
    _processingErrorContext = processingErrorContext;
    _logger = logger;
  }

  /// <summary>
  ///   Records that a catalog could not be delivered. Called per CATALOG, not per batch:
  ///   a PriceList spans many pages and any page can reject.
  /// </summary>
  public async Task RecordAsync(
    short shopId,
    ICatalog catalog,
    int? sagePriceListId,
    Exception exception)
  {
    try
    {
      var message = Describe(catalog, sagePriceListId, exception);
      var existing = await FindAsync(shopId, catalog);

      if (existing is null)
      {
        await _processingErrorContext.Value.InsertAsync(new ProcessingError
        {
          ErpPrimaryKey = catalog.CatalogKey,
          ShopifyId = catalog.ShopifyPriceListId,
          ShopId = shopId,
          ModelName = "CatalogPrice",
          ErrorType = ProcessingErrorType.DataError,
          OperationType = CrudOperationType.Update,
          Message = message,
          Retries = 1,
          LastRetry = DateTime.Now,
          CreatedAt = DateTime.Now
        });
      }
      else
      {
        await _processingErrorContext.Value.UpdateAsync(new ProcessingError
        {
          ProcessingErrorUId = existing.ProcessingErrorUId,
          ErpPrimaryKey = existing.ErpPrimaryKey,
          ShopifyId = existing.ShopifyId,
          ShopId = existing.ShopId,
          ModelName = existing.ModelName,
          BulkId = existing.BulkId,
          BulkOrderId = existing.BulkOrderId,
          ErrorType = existing.ErrorType,
          OperationType = existing.OperationType,
          Message = message,
          Retries = existing.Retries + 1,
          LastRetry = DateTime.Now,
          CreatedAt = existing.CreatedAt
        });
      }
    }
    catch (Exception journalException)
    {
      _logger.LogError(journalException,
        "Could not record the failure of catalog '{CatalogKey}' (shop {ShopId}) in the error list.",
        catalog.CatalogKey, shopId);
    }
  }

  /// <summary>
  ///   Removes a catalog's error entry once it pushed completely and cleanly again, so the
  ///   dashboard stops reporting a problem that has gone away.
  /// </summary>
  public async Task ClearAsync(short shopId, ICatalog catalog)
  {
    try
    {
      var existing = await FindAsync(shopId, catalog);

      if (existing is null)
      {
        return;
      }

      await _processingErrorContext.Value.DeleteAsync(existing.ProcessingErrorUId);

      _logger.LogInformation(
        "Catalog '{CatalogKey}' (shop {ShopId}) pushed cleanly again after {Retries} failed run(s); its error entry was removed.",
        catalog.CatalogKey, shopId, existing.Retries);
    }
    catch (Exception journalException)
    {
      _logger.LogError(journalException,
        "Could not clear the error entry of catalog '{CatalogKey}' (shop {ShopId}).",
        catalog.CatalogKey, shopId);
    }
  }

  /// <summary>
  ///   Pure on purpose: the same message is the source of truth for the error entry and
  ///   the log, and testable without a database.
  /// </summary>
  internal static string Describe(ICatalog catalog, int? sagePriceListId, Exception exception)
  {
    var builder = new StringBuilder();

    builder.Append($"Catalog '{catalog.CatalogKey}'");

    if (!string.IsNullOrWhiteSpace(catalog.Title))
    {
      builder.Append($" ({catalog.Title})");
    }

    builder.Append(sagePriceListId.HasValue
      ? $", Sage price list {sagePriceListId}"
      : ", no Sage price list configured");

    if (exception is not CatalogPricePushException pushException)
    {
      builder.AppendLine(": the push failed.");
      builder.AppendLine(exception.Message);
      return builder.ToString();
    }

    if (!string.IsNullOrWhiteSpace(pushException.UserErrors))
    {
      builder.AppendLine($": Shopify rejected the request carrying {pushException.PriceCount} fixed price(s). Prices it " +
        "accepted were still written - the user errors name the entries it refused.");
    }
    else
    {
      builder.AppendLine($": Shopify silently did not write {pushException.RejectedVariantIds.Count} " +
        $"of {pushException.PriceCount} fixed price(s).");
    }

    if (pushException.RejectedVariantIds.Count > 0)
    {
      builder.AppendLine(DescribeVariants(pushException.RejectedVariantIds));
    }

    builder.AppendLine(string.IsNullOrWhiteSpace(pushException.UserErrors)
      ? "Shopify reported no user errors; see the log for the GraphQL errors."
      : "User errors: " + pushException.UserErrors.Trim());

    return builder.ToString();
  }

  private static string DescribeVariants(IReadOnlyCollection<string> variantIds)
  {
    if (variantIds.Count == 0)
    {
      return "No variants were named.";
    }

    var appendix = string.Join(", ", variantIds.Take(MaxNamedVariants));

    return variantIds.Count > MaxNamedVariants
      ? $"Variants: {appendix} (+{variantIds.Count - MaxNamedVariants} more)"
      : $"Variants: {appendix}";
  }

  private async Task<IProcessingError?> FindAsync(short shopId, ICatalog catalog)
  {
    return await _processingErrorContext.Value.GetByModelKeyAsync(
      "CatalogPrice", shopId, catalog.CatalogKey);
  }
}
