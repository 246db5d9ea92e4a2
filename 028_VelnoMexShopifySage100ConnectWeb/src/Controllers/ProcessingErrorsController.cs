/*
 * Serves GET /errors by fetching up to MaxErrors recent processing errors through the lazily held
 * context on each request and passing them to the view. Any exception during that fetch is logged,
 * and the view then gets an empty array with IsAvailable false, so the page renders with an
 * unavailable state.
 */
using System;

using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Processing;
using VelnoMex.Shopify.Sage100Connect.Web.Models.ProcessingErrors;

using Microsoft.AspNetCore.Mvc;

namespace VelnoMex.Shopify.Sage100Connect.Web.Controllers;

/// <summary>
/// Shows the most recent processing errors, read directly on each request.
/// </summary>
public sealed class ProcessingErrorsController : Controller
{
    private const int MaxErrors = 200;

    private readonly Lazy<IProcessingErrorContext> _processingErrorContext;
    private readonly ILogger<ProcessingErrorsController> _logger;

    public ProcessingErrorsController(Lazy<IProcessingErrorContext> processingErrorContext, ILogger<ProcessingErrorsController> logger)
    {
        _processingErrorContext = processingErrorContext;
        _logger = logger;
    }

    [HttpGet("/errors")]
    public async Task<IActionResult> Index()
    {
        try
        {
            var errors = await _processingErrorContext.Value.GetRecentAsync(MaxErrors);

            return View(new ProcessingErrorsViewModel { Errors = errors, IsAvailable = true });
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Could not load the processing errors.");

            // Errors is set to an empty array rather than null, so the view can enumerate it in
            // the failure case as well.
            return View(new ProcessingErrorsViewModel { Errors = Array.Empty<IProcessingError>(), IsAvailable = false });
        }
    }
}
