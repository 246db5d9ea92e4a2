/*
 * Executes a manual catalog job by picking the target shops, dispatching the job kind to one of
 * three processors for each shop in turn, and folding the per-shop outcomes into one result.
 * ExecuteAsync loads the shops, narrows them to job.ShopId when it is set, and calls RunAsync for
 * each one. DescribeJob supplies the label used in the result messages. The result is a failure
 * only when no shop matches or every targeted shop failed.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model.Jobs;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Jobs;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Jobs;

/// <summary>
/// Runs the catalog jobs that an admin triggers manually. For each targeted
/// shop the matching processor executes once - the job adds no catalog logic,
/// it only makes the processors callable on demand.
///
/// One failing shop does not abort the run for the others, and failed shops
/// are reported in the result message.
/// </summary>
internal sealed class CatalogJobHandler : IManualJobHandler
{
    private readonly IShopContext _shopContext;
    private readonly CatalogProvisioningProcessor _provisioningProcessor;
    private readonly CatalogSyncProcessor _syncProcessor;
    private readonly CatalogAssignmentProcessor _assignmentProcessor;
    private readonly ILogger<CatalogJobHandler> _logger;

    /// <summary>
    /// These strings must match the cases in RunAsync and DescribeJob; a kind listed here but
    /// missing there would fail on every shop.
    /// </summary>
    public IReadOnlyList<string> JobKinds { get; } =
    [
        "CatalogProvisioning",
        "CatalogRefresh",
        "CatalogAssignmentPush"
    ];

    public CatalogJobHandler(IShopContext shopContext, CatalogProvisioningProcessor provisioningProcessor, CatalogSyncProcessor syncProcessor, CatalogAssignmentProcessor assignmentProcessor, ILogger<CatalogJobHandler> logger)
    {
        _shopContext = shopContext;
        _provisioningProcessor = provisioningProcessor;
        _syncProcessor = syncProcessor;
        _assignmentProcessor = assignmentProcessor;
        _logger = logger;
    }

    public async Task<ManualJobExecutionResult> ExecuteAsync(ManualJobRow job, CancellationToken cancellationToken)
    {
        var shops = await _shopContext.GetShopsAsync();

        if (shops.IsNullOrEmpty())
        {
            return ManualJobExecutionResult.Failure("Es ist kein Shop konfiguriert.");
        }

        // Without a ShopId the job targets every configured shop.
        var targetShops = job.ShopId.HasValue
            ? shops.Where(shop => shop.ShopId == job.ShopId).ToArray()
            : shops.ToArray();

        // A ShopId that matches no configured shop ends the job here, before any processor runs.
        if (targetShops.Length == 0)
        {
            return ManualJobExecutionResult.Failure($"Shop {job.ShopId} ist nicht konfiguriert.");
        }

        var label = DescribeJob(job.JobKind);
        var failed = new List<short>();

        foreach (var shop in targetShops)
        {
            // Cancellation is checked before each shop and propagates out of the method instead of
            // being counted as a shop failure.
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                // The catch filter records an OperationCanceledException as a shop failure only
                // while this run's token is not cancelled, for example a timeout raised inside a
                // processor. A real cancellation of the run propagates.
                await RunAsync(job.JobKind, shop.Mandant, shop.ShopId, cancellationToken);
            }
            catch (Exception exception) when (exception is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
            {
                // The other shops are still worth running.
                _logger.LogError(exception, "Manual {JobKind} failed for shop {ShopId}.", job.JobKind, shop.ShopId);
                failed.Add(shop.ShopId);
            }
        }

        // For example, with three target shops and one failure, this check is skipped, succeeded
        // is 2 and the message lists the failed shop id.
        if (failed.Count == targetShops.Length)
        {
            return ManualJobExecutionResult.Failure($"{label} ist für alle Shops fehlgeschlagen. Details stehen im Log.");
        }

        var succeeded = targetShops.Length - failed.Count;

        return failed.Count == 0
            ? ManualJobExecutionResult.Success(succeeded, $"{label} für {succeeded} Shop(s) ausgeführt.")
            : ManualJobExecutionResult.Success(succeeded, $"{label} für {succeeded} Shop(s) ausgeführt; fehlgeschlagen: {string.Join(", ", failed)}. Details stehen im Log.");
    }

    /// <summary>
    /// An unknown job kind throws here, so the loop records every shop as failed and ExecuteAsync
    /// returns the all-shops failure with the generic label.
    /// </summary>
    private async Task RunAsync(string jobKind, int mandant, short shopId, CancellationToken cancellationToken)
    {
        switch (jobKind)
        {
            case "CatalogProvisioning":
                await _provisioningProcessor.ProvisionAsync(mandant, shopId, cancellationToken);
                break;

            // Forced: the admin asked for the refresh.
            case "CatalogRefresh":
                await _syncProcessor.RefreshAsync(mandant, shopId, true, cancellationToken);
                break;

            case "CatalogAssignmentPush":
                await _assignmentProcessor.PushAsync(mandant, shopId, cancellationToken);
                break;

            default:
                throw new InvalidOperationException($"Unsupported catalog job kind '{jobKind}'.");
        }
    }

    /// <summary>
    /// Unknown kinds fall back to a generic label, so the result message can still be built.
    /// </summary>
    private static string DescribeJob(string jobKind)
    {
        return jobKind switch
        {
            "CatalogProvisioning" => "Die Übertragung der Märkte und Kataloge",
            "CatalogRefresh" => "Der Abgleich der Märkte und Kataloge",
            "CatalogAssignmentPush" => "Die Übertragung der Artikel-Zuordnungen",
            _ => "Der Katalog-Vorgang"
        };
    }
}
