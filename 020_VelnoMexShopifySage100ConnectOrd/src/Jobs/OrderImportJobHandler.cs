/*
 * Runs a manual order import for every configured shop, or only the shop the job row names, while
 * holding the shared import gate. ExecuteAsync first takes a lease from OrderImportGate, then
 * loads the shops and imports each one through OrderProcessor. A shop that fails is recorded and
 * the loop goes on, so one broken shop does not stop the others. The job fails when the gate stays
 * busy, no shop matches, or every shop fails; otherwise it succeeds with the count of imported
 * shops and any failed IDs.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model.Jobs;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Processors;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Jobs;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Jobs;

/// <summary>
/// Executes a manually triggered order import: pulls the orders of all configured shops — or just the one shop a
/// job row targets — without waiting for the next scheduled <c>OrderWatchJob</c> run. Holds the shared import gate
/// for the whole pass, so a manual run never overlaps the scheduled import while it is polling or posting.
/// </summary>
internal sealed class OrderImportJobHandler : IManualJobHandler
{
    /// <summary>
    /// Short wait: if the other importer holds the gate past five seconds, the job reports busy
    /// instead of blocking.
    /// </summary>
    private static readonly TimeSpan GateTimeout = TimeSpan.FromSeconds(5);

    private readonly IShopContext _shopContext;
    private readonly OrderProcessor _orderProcessor;
    private readonly OrderImportGate _gate;
    private readonly ILogger<OrderImportJobHandler> _logger;

    public IReadOnlyList<string> JobKinds { get; } = new[] { "OrderImport" };

    public OrderImportJobHandler(IShopContext shopContext, OrderProcessor orderProcessor, OrderImportGate gate, ILogger<OrderImportJobHandler> logger)
    {
        _shopContext = shopContext;
        _orderProcessor = orderProcessor;
        _gate = gate;
        _logger = logger;
    }

    public async Task<ManualJobExecutionResult> ExecuteAsync(ManualJobRow job, CancellationToken cancellationToken)
    {
        using IDisposable? lease = await _gate.AcquireAsync(GateTimeout, cancellationToken);
        // The using lease holds the gate until the method returns, across every early return and
        // exception; null means the wait timed out.
        if (lease is null)
        {
            return ManualJobExecutionResult.Failure("Der planmäßige Bestellabruf läuft gerade. Bitte in einem Moment erneut versuchen.");
        }

        IReadOnlyList<Data.Context.Sdk.Contracts.Model.IShop> shops = await _shopContext.GetShopsAsync();
        if (shops.IsNullOrEmpty())
        {
            return ManualJobExecutionResult.Failure("Es ist kein Shop konfiguriert.");
        }

        // With a ShopId set, only that shop is kept; for example, ShopId 3 with configured shops 1
        // and 2 gives an empty array, which is reported below.
        short[] targetShops = job.ShopId.HasValue
            ? shops.Where(shop => shop.ShopId == job.ShopId).Select(shop => shop.ShopId).ToArray()
            : shops.Select(shop => shop.ShopId).ToArray();
        if (targetShops.Length == 0)
        {
            return ManualJobExecutionResult.Failure($"Shop {job.ShopId} ist nicht konfiguriert.");
        }

        var failed = new List<short>();
        foreach (short shopId in targetShops)
        {
            // Checked between shops, so a cancellation stops the pass before the next shop starts.
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                await _orderProcessor.ImportOrdersAsync(shopId, cancellationToken);
            }
            catch (Exception ex) when (!(ex is OperationCanceledException && cancellationToken.IsCancellationRequested))
            {
                // The catch filter lets a cancellation from this job's token propagate; any other
                // exception is logged and the loop continues.
                _logger.LogError(ex, "Manual order import failed for shop {ShopId}.", shopId);
                failed.Add(shopId);
            }
        }

        // Example: with 3 target shops, 3 failures give a failure result, while 1 failure gives a
        // success with 2 imported and the failed ID listed.
        if (failed.Count == targetShops.Length)
        {
            return ManualJobExecutionResult.Failure("Der Bestellabruf ist für alle Shops fehlgeschlagen. Details stehen im Log.");
        }

        int imported = targetShops.Length - failed.Count;
        return failed.Count == 0
            ? ManualJobExecutionResult.Success(imported, $"Bestellabruf für {imported} Shop(s) ausgeführt.")
            : ManualJobExecutionResult.Success(imported, $"Bestellabruf für {imported} Shop(s) ausgeführt; fehlgeschlagen: {string.Join(", ", failed)}. Details stehen im Log.");
    }
}
