/*
 * Runs the key import on demand for one shop or for every configured shop, and folds the per-shop
 * outcomes into one manual job result. Shops are loaded and, when the job names a shop, filtered
 * to it; the processor then runs for each shop in turn. Restored key counts are summed and a text
 * log is built as it goes. A null report means the shop was skipped, which does not fail the job.
 * An exception from one shop is logged, does not stop the other shops, and makes the job fail; a
 * cancellation requested through the token is rethrown instead. Derived classes supply only the
 * job kinds.
 */
using System.Text;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model.Jobs;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.KeyImport.Sdk.Processors;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Jobs;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.KeyImport.Sdk.Jobs;

/// <summary>
/// Adapts <see cref="KeyImportProcessor" /> to the manual job queue, so the key re-read can be run on demand
/// rather than waiting for the next cyclic pass of the scheduler.
/// </summary>
public abstract class KeyImportJobHandlerBase(
    IShopContext shopContext,
    KeyImportProcessor keyImportProcessor,
    ILogger logger) : IManualJobHandler
{

    /// <inheritdoc />
    public abstract IReadOnlyList<string> JobKinds { get; }

    /// <inheritdoc />
    public async Task<ManualJobExecutionResult> ExecuteAsync(ManualJobRow job, CancellationToken cancellationToken)
    {
        var shops = await shopContext.GetShopsAsync();
        if (shops.IsNullOrEmpty())
        {
            return ManualJobExecutionResult.Failure("Es ist kein Shop konfiguriert.");
        }

        // With no ShopId every shop is a target; with ShopId 3 and only shops 1 and 2 configured,
        // the array is empty and the job fails.
        var targets = job.ShopId is null ? shops.ToArray() : shops.Where(shop => shop.ShopId == job.ShopId.Value).ToArray();
        if (targets.Length == 0)
        {
            return ManualJobExecutionResult.Failure($"Shop {job.ShopId} ist nicht konfiguriert.");
        }

        var totalMapped = 0;
        var log = new StringBuilder();
        var failedShops = new List<short>();

        foreach (var shop in targets)
        {
            // Checked before each shop, so a cancellation stops the run between shops.
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                var report = await keyImportProcessor.RunAsync(shop.ShopId, cancellationToken);
                if (report is null)
                {
                    log.Append($"Shop {shop.ShopId}: übersprungen (der Shop war nicht lesbar). ");
                    continue;
                }

                totalMapped += report.TotalMapped;
                log.Append($"Shop {shop.ShopId}: {report.StagedCount} Varianten gelesen, {report.ProductsMapped} Produkte / {report.VariantsMapped} Varianten / {report.BundlesMapped} Stücklisten / {report.InventoryItemsMapped} Bestandsobjekte zugeordnet, Konflikte: {report.ConflictSummary}. ");
            }
            catch (Exception ex) when (!(ex is OperationCanceledException && cancellationToken.IsCancellationRequested))
            {
                logger.LogError(ex, "Unable to run the key import for shop '{ShopId}'!", shop.ShopId);
                failedShops.Add(shop.ShopId);
            }
        }

        // A single failed shop fails the whole job, but the log still carries the counts of the
        // shops that succeeded.
        if (failedShops.Count > 0)
        {
            log.Append($"Fehlgeschlagen für Shop(s): {string.Join(", ", failedShops)} - Details im Protokoll.");
            return ManualJobExecutionResult.Failure(log.ToString().Trim());
        }

        // Trim drops the space left after the last log entry; for example, shops mapping 5 and 0
        // keys give Success(5, …).
        return ManualJobExecutionResult.Success(totalMapped, log.ToString().Trim());
    }
}
