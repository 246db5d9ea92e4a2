/*
 * Builds the dashboard model from change request, processing error, change tracking and
 * primary-key count summaries, and pairs it with the connector runtime state. The full page and
 * the tiles partial both go through BuildModelAsync. That method caches the result in memory for
 * 15 seconds under one of two keys, split by exact or approximate counts. Any load failure gives a
 * model marked as database unreachable that still carries the connector state.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Runtime;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Web.Models.Dashboard;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Memory;
using System.Threading;

namespace VelnoMex.Shopify.Sage100Connect.Web.Controllers;

[Authorize(Policy = "MarketManagement")]
public sealed class DashboardController : Controller
{
    /// <summary>
    /// Absolute lifetime of each cached model; a bypass removes the entry before it expires.
    /// </summary>
    private static readonly TimeSpan CacheDuration = TimeSpan.FromSeconds(15);

    /// <summary>
    /// Lazy, so the context is resolved only when a cache miss loads data; a resolution failure is
    /// then caught in BuildModelAsync.
    /// </summary>
    private readonly Lazy<IDashboardContext> _dashboardContext;
    private readonly IConnectorRuntimeState _runtimeState;
    private readonly IMemoryCache _cache;
    private readonly ILogger<DashboardController> _logger;

    public DashboardController(
        Lazy<IDashboardContext> dashboardContext,
        IConnectorRuntimeState runtimeState,
        IMemoryCache cache,
        ILogger<DashboardController> logger)
    {
        _dashboardContext = dashboardContext;
        _runtimeState = runtimeState;
        _cache = cache;
        _logger = logger;
    }

    [HttpGet("/")]
    public async Task<IActionResult> Index(bool refresh = false, bool exact = false, CancellationToken cancellationToken = default)
    {
        DashboardViewModel model = await BuildModelAsync(refresh, IsExactCountAllowed(exact), cancellationToken);
        return View(model);
    }

    [HttpGet("/dashboard/tiles")]
    public async Task<IActionResult> Tiles(bool exact = false, CancellationToken cancellationToken = default)
    {
        // Tiles always reload, so each tile request also replaces the cached entry that later page
        // loads read.
        DashboardViewModel model = await BuildModelAsync(bypassCache: true, IsExactCountAllowed(exact), cancellationToken);
        return PartialView("_Tiles", model);
    }

    private bool IsExactCountAllowed(bool requested)
    {
        // Exact counts need both the request flag and the Admin role. For example, exact=true from
        // a non-Admin user gives false and the "dashboard:approx" key.
        return requested && User.IsInRole("Admin");
    }

    private async Task<DashboardViewModel> BuildModelAsync(bool bypassCache, bool exactCounts, CancellationToken cancellationToken)
    {
        string cacheKey = CacheKey(exactCounts);

        if (bypassCache)
        {
            // Removing the entry forces GetOrCreateAsync below to run the factory instead of
            // returning the cached model.
            _cache.Remove(cacheKey);
        }

        try
        {
            // A null cached or loaded value falls back to the unavailable model.
            return await _cache.GetOrCreateAsync(cacheKey, async entry =>
            {
                entry.AbsoluteExpirationRelativeToNow = CacheDuration;
                // The factory uses the cancellation token of the request that missed the cache.
                return await LoadAsync(exactCounts, cancellationToken);
            }) ?? BuildUnavailableModel();
        }
        catch (Exception exception)
        {
            // Load exceptions are logged and replaced by the fallback model, so they never reach
            // the error page.
            _logger.LogWarning(exception, "Dashboard data could not be loaded; showing the connector state only.");
            return BuildUnavailableModel();
        }
    }

    private async Task<DashboardViewModel> LoadAsync(bool exactCounts, CancellationToken cancellationToken)
    {
        IDashboardContext context = _dashboardContext.Value;

        // The four queries run one after another on the same context, not in parallel.
        var changeRequests = await context.GetChangeRequestSummaryAsync(cancellationToken);
        var errors = await context.GetProcessingErrorSummaryAsync(cancellationToken);
        var tracking = await context.GetChangeTrackingStateAsync(cancellationToken);
        var counts = await context.GetPrimaryKeyTableCountsAsync(exactCounts, cancellationToken);

        // DatabaseReachable is set true only here, after all four queries have returned.
        return new DashboardViewModel
        {
            ConnectorState = _runtimeState,
            DatabaseReachable = true,
            ChangeRequests = changeRequests,
            ProcessingErrors = errors,
            ChangeTracking = tracking,
            PrimaryKeyCounts = counts
        };
    }

    private DashboardViewModel BuildUnavailableModel()
    {
        return new DashboardViewModel
        {
            ConnectorState = _runtimeState,
            DatabaseReachable = false
        };
    }

    private static string CacheKey(bool exactCounts)
    {
        return exactCounts ? "dashboard:exact" : "dashboard:approx";
    }
}
