/*
 * Serves GET /order-errors by reading up to MaxErrors recent failed order imports through the
 * lazily held context on every request and rendering them. If the read throws, the exception is
 * logged and the same view still renders, with an empty list and IsAvailable false, so the page
 * shows an unavailable state instead of an error page.
 */
using System;

using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Web.Models.OrderImportErrors;

using Microsoft.AspNetCore.Mvc;

namespace VelnoMex.Shopify.Sage100Connect.Web.Controllers;

/// <summary>
/// Shows the most recent failed order imports, read directly on each request.
/// </summary>
public sealed class OrderImportErrorsController : Controller
{
    private const int MaxErrors = 200;

    private readonly Lazy<IOrderImportErrorContext> _orderImportErrorContext;
    private readonly ILogger<OrderImportErrorsController> _logger;

    public OrderImportErrorsController(Lazy<IOrderImportErrorContext> orderImportErrorContext, ILogger<OrderImportErrorsController> logger)
    {
        _orderImportErrorContext = orderImportErrorContext;
        _logger = logger;
    }

    [HttpGet("/order-errors")]
    public async Task<IActionResult> Index()
    {
        try
        {
            // Value is first read inside the try, so an exception raised while the context is
            // being created is caught and logged like a failed query.
            var errors = await _orderImportErrorContext.Value.GetRecentAsync(MaxErrors);

            return View(new OrderImportErrorsViewModel { Errors = errors, IsAvailable = true });
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Could not load the failed order imports.");

            return View(new OrderImportErrorsViewModel { Errors = Array.Empty<OrderImportError>(), IsAvailable = false });
        }
    }
}
