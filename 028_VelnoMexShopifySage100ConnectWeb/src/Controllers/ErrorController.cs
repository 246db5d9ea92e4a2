/*
 * Renders the error view at /error, which is reachable without authentication.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace VelnoMex.Shopify.Sage100Connect.Web.Controllers;

public sealed class ErrorController : Controller
{
    [Route("/error")]
    [AllowAnonymous]
    public IActionResult Index()
    {
        return View();
    }
}
