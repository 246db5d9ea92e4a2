/*
 * Shows the connector status page from the shared runtime state. An anti-forgery-checked POST asks
 * the supervisor to restart the connector, then redirects back to the page with a status message.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Runtime;
using System.Threading;

namespace VelnoMex.Shopify.Sage100Connect.Web.Controllers;

public sealed class ConnectorController : Controller
{
    private readonly IConnectorRuntimeState _runtimeState;
    private readonly Lazy<IConnectorSupervisor> _supervisor;

    public ConnectorController(IConnectorRuntimeState runtimeState, Lazy<IConnectorSupervisor> supervisor)
    {
        _runtimeState = runtimeState;
        _supervisor = supervisor;
    }

    [HttpGet("/connector")]
    public IActionResult Index()
    {
        return View(_runtimeState);
    }

    [HttpPost("/connector/restart")]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Restart(CancellationToken cancellationToken)
    {
        // The supervisor is first resolved here, on the first restart request. The redirect
        // follows only after RestartAsync completes; if it throws, no status message is set.
        await _supervisor.Value.RestartAsync(cancellationToken);
        // TempData keeps the message across the redirect to Index.
        TempData["StatusMessage"] = "Der Connector-Neustart wurde ausgelöst.";
        return RedirectToAction(nameof(Index));
    }
}
