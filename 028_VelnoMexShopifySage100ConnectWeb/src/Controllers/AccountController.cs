/*
 * Handles sign-in to the admin UI, either by local user name and password or through the Negotiate
 * (Windows) scheme, and both paths end in a cookie sign-in under "ConfigAdminCookie" followed by a
 * redirect that depends on the role. A local login builds its claims principal here from the
 * authenticated user record, while a Windows login takes the principal resolved by the Windows
 * sign-in service. The first-run setup can create one initial local admin only while no user
 * exists, and the login page checks the same condition to show or hide the setup notice. A
 * password change first re-verifies the current password through the same local authentication and
 * then stores a new hash. Each service is held as a Lazy and is only created when an action reads
 * its Value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Security;
using VelnoMex.Shopify.Sage100Connect.Web.Configuration;
using VelnoMex.Shopify.Sage100Connect.Web.Models.Account;
using VelnoMex.Shopify.Sage100Connect.Web.Security;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace VelnoMex.Shopify.Sage100Connect.Web.Controllers;

/// <summary>
/// Sign-in, sign-out, password change and the first-run setup.
/// </summary>
public sealed class AccountController : Controller
{
    /// <summary>
    /// Where a customer lands after signing in when no reachable return URL is given.
    /// </summary>
    private const string CustomerLandingPath = "/release";

    private readonly Lazy<IWebUserAuthenticator> _authenticator;
    private readonly Lazy<WindowsSignInService> _windowsSignIn;
    private readonly Lazy<IWebUserContext> _webUserContext;
    private readonly ConfigAdminUiOptions _options;
    private readonly ILogger<AccountController> _logger;

    public AccountController(
        Lazy<IWebUserAuthenticator> authenticator,
        Lazy<WindowsSignInService> windowsSignIn,
        Lazy<IWebUserContext> webUserContext,
        ConfigAdminUiOptions options,
        ILogger<AccountController> logger)
    {
        _authenticator = authenticator;
        _windowsSignIn = windowsSignIn;
        _webUserContext = webUserContext;
        _options = options;
        _logger = logger;
    }

    [HttpGet("/login")]
    [AllowAnonymous]
    public async Task<IActionResult> Login(string? returnUrl = null, CancellationToken cancellationToken = default)
    {
        var model = new LoginViewModel { ReturnUrl = returnUrl };

        // The view flags for the Windows button and the first-run notice are set again on every
        // path that renders the login view, including the error paths below.
        await ApplyLoginOptionsAsync(model, cancellationToken);

        return View(model);
    }

    [HttpPost("/login")]
    [AllowAnonymous]
    public async Task<IActionResult> Login(LoginViewModel model, CancellationToken cancellationToken)
    {
        if (!ModelState.IsValid)
        {
            await ApplyLoginOptionsAsync(model, cancellationToken);
            return View(model);
        }

        var result = await _authenticator.Value.AuthenticateLocalAsync(model.UserName, model.Password, cancellationToken);
        // A Success outcome without a user counts as a failure too; DescribeFailure then gives the
        // generic message, because Success falls into its default arm.
        if (result.Outcome != WebUserAuthenticationOutcome.Success || result.User is null)
        {
            model.ErrorMessage = DescribeFailure(result.Outcome);
            // Cleared so the model handed back to the view no longer holds the typed password.
            model.Password = string.Empty;

            await ApplyLoginOptionsAsync(model, cancellationToken);
            return View(model);
        }

        // The scheme name must match the one given to the identity in BuildLocalPrincipal and the
        // one cleared in Logout.
        await HttpContext.SignInAsync(
            "ConfigAdminCookie",
            BuildLocalPrincipal(result.User));

        _logger.LogInformation("Local login for '{User}'.", result.User.UserName);

        return RedirectToLocal(model.ReturnUrl, result.User.Role);
    }

    [HttpGet("/login/windows")]
    [Authorize(AuthenticationSchemes = "Negotiate")]
    public async Task<IActionResult> WindowsLogin(string? returnUrl = null, CancellationToken cancellationToken = default)
    {
        // If the Negotiate handler produced no Windows identity, the user is sent back to the
        // login page with an error message instead of getting a failed request.
        if (User.Identity is not System.Security.Principal.WindowsIdentity windowsIdentity)
        {
            return RedirectToLoginWithError("Windows-Authentifizierung ist auf diesem System nicht verfügbar.");
        }

        var resolved = await _windowsSignIn.Value.ResolveAsync(windowsIdentity, cancellationToken);
        if (!resolved.IsAuthorized || resolved.Principal is null)
        {
            return RedirectToLoginWithError(resolved.DeniedReason ?? "Anmeldung nicht möglich.");
        }

        await HttpContext.SignInAsync(
            "ConfigAdminCookie",
            resolved.Principal);

        _logger.LogInformation("Windows login for '{User}'.", resolved.Principal.Identity?.Name);

        // The role for the redirect comes from the principal's role claims. Any principal not in
        // the Customer role is treated as Admin, so it gets the unrestricted return-URL check and
        // the "/" landing.
        var role = resolved.Principal.IsInRole(nameof(WebUserRole.Customer)) ? WebUserRole.Customer : WebUserRole.Admin;
        return RedirectToLocal(returnUrl, role);
    }

    [HttpPost("/logout")]
    [Authorize]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Logout()
    {
        // Both login paths issue their cookie under this one scheme, so this single call ends
        // either kind of session.
        await HttpContext.SignOutAsync("ConfigAdminCookie");
        return RedirectToAction(nameof(Login));
    }

    [HttpGet("/login/denied")]
    [AllowAnonymous]
    public IActionResult AccessDenied() => View();

    // ---- First-run setup ------------------------------------------------------------

    [HttpGet("/setup")]
    [AllowAnonymous]
    public async Task<IActionResult> FirstRunSetup(CancellationToken cancellationToken)
    {
        // Setup is open only while the user store is empty. Once any account exists, both GET and
        // POST send the visitor to the login page.
        if (await _webUserContext.Value.HasAnyUserAsync(cancellationToken))
        {
            return RedirectToAction(nameof(Login));
        }

        return View(new FirstRunSetupViewModel());
    }

    [HttpPost("/setup")]
    [AllowAnonymous]
    public async Task<IActionResult> FirstRunSetup(FirstRunSetupViewModel model, CancellationToken cancellationToken)
    {
        // Checked again on POST because the form may have been loaded before another setup
        // finished. Without this check a second anonymous submission could add another admin.
        if (await _webUserContext.Value.HasAnyUserAsync(cancellationToken))
        {
            return RedirectToAction(nameof(Login));
        }

        if (!ModelState.IsValid)
        {
            return View(model);
        }

        // The first account is always an enabled local admin with a hashed password. An empty or
        // whitespace display name falls back to the user name.
        WebUser first = new()
        {
            UserName = model.UserName,
            LoginType = WebUserLoginType.Local,
            Role = WebUserRole.Admin,
            PasswordHash = _authenticator.Value.HashPassword(model.Password),
            DisplayName = string.IsNullOrWhiteSpace(model.DisplayName) ? model.UserName : model.DisplayName,
            IsEnabled = true
        };

        await _webUserContext.Value.InsertAsync(first, cancellationToken);
        _logger.LogWarning("First-run setup created the initial local account '{User}'.", first.UserName);

        return RedirectToAction(nameof(Login));
    }

    [HttpGet("/account/password")]
    [Authorize]
    public IActionResult ChangePassword() => View(new ChangePasswordViewModel());

    [HttpPost("/account/password")]
    [Authorize]
    public async Task<IActionResult> ChangePassword(ChangePasswordViewModel model, CancellationToken cancellationToken)
    {
        if (!ModelState.IsValid)
        {
            return View(model);
        }

        var name = User.Identity?.Name ?? string.Empty;
        // Re-authenticating with the current password both confirms it and loads the stored user
        // record that the update below is built from.
        var verified = await _authenticator.Value.AuthenticateLocalAsync(name, model.CurrentPassword, cancellationToken);
        if (verified.Outcome != WebUserAuthenticationOutcome.Success || verified.User is null)
        {
            ModelState.AddModelError(nameof(model.CurrentPassword), "Das aktuelle Passwort ist nicht korrekt.");
            return View(model);
        }

        // The record is rebuilt from the verified user so that only the hash differs from what was
        // loaded.
        await _webUserContext.Value.UpdateAsync(
            CloneWithNewHash(verified.User, _authenticator.Value.HashPassword(model.NewPassword)),
            cancellationToken);

        TempData["StatusMessage"] = "Das Passwort wurde geändert.";
        // Redirecting after the POST keeps a page refresh from resubmitting the form. The status
        // text reaches the next GET through TempData.
        return RedirectToAction(nameof(ChangePassword));
    }

    /// <summary>
    /// Copies each listed field into a new instance and replaces only PasswordHash. A field added
    /// to WebUser but not listed here would reach UpdateAsync with its default value.
    /// </summary>
    private static WebUser CloneWithNewHash(WebUser user, string newHash) => new()
    {
        WebUserUId = user.WebUserUId,
        UserName = user.UserName,
        LoginType = user.LoginType,
        Role = user.Role,
        PasswordHash = newHash,
        DisplayName = user.DisplayName,
        IsEnabled = user.IsEnabled,
        FailedLoginCount = user.FailedLoginCount,
        LockedUntil = user.LockedUntil,
        LastLoginAt = user.LastLoginAt,
        CreatedAt = user.CreatedAt,
        ModifiedAt = user.ModifiedAt
    };

    // ---- Internals --------------------------------------------------------------------

    private static ClaimsPrincipal BuildLocalPrincipal(WebUser user)
    {
        // The role is stored as the enum name, which is what
        // IsInRole(nameof(WebUserRole.Customer)) and role-based policies compare against.
        List<Claim> claims =
        [
            new(ClaimTypes.Name, user.UserName),
            new(ClaimTypes.Role, user.Role.ToString()),
            new("sage100connect:login-type", nameof(WebUserLoginType.Local))
        ];

        if (!string.IsNullOrWhiteSpace(user.DisplayName))
        {
            claims.Add(new Claim(ClaimTypes.GivenName, user.DisplayName));
        }

        // Passing an authentication type makes the identity count as authenticated; a
        // ClaimsIdentity built without one reports IsAuthenticated as false.
        return new ClaimsPrincipal(new ClaimsIdentity(claims, "ConfigAdminCookie"));
    }

    private IActionResult RedirectToLoginWithError(string message)
    {
        // TempData carries the message across the redirect to the GET login action.
        TempData["LoginError"] = message;
        return RedirectToAction(nameof(Login));
    }

    private IActionResult RedirectToLocal(string? returnUrl, WebUserRole role)
    {
        // All three checks must pass: the URL is non-empty, it is local per Url.IsLocalUrl (which
        // rejects absolute URLs to other hosts), and the role may reach it. For example, a
        // customer with "/tables/orders" goes there, while "/settings" falls back to "/release".
        if (!string.IsNullOrEmpty(returnUrl) && Url.IsLocalUrl(returnUrl) && IsReachableByRole(returnUrl, role))
        {
            return Redirect(returnUrl);
        }

        // Customers are led to the release page, administrators to the Shop Management.
        return Redirect(role == WebUserRole.Customer ? CustomerLandingPath : "/");
    }

    /// <summary>
    /// Guards the return URL handed over by the login form. A customer is only sent back
    /// to the root or to one of the paths open to customers.
    /// </summary>
    private static bool IsReachableByRole(string returnUrl, WebUserRole role)
    {
        // Every role other than Customer may return to any local URL.
        if (role != WebUserRole.Customer)
        {
            return true;
        }

        // The root, also with an appended query, is accepted as it stands.
        if (returnUrl == "/" || returnUrl.StartsWith("/?", StringComparison.Ordinal))
        {
            return true;
        }

        // The prefix match ignores case, and "/release" has no trailing slash, so "/Release?x=1"
        // and "/releases" both pass.
        return CustomerReachablePaths.Any(path => returnUrl.StartsWith(path, StringComparison.OrdinalIgnoreCase));
    }

    private static readonly string[] CustomerReachablePaths = ["/release", "/tables/", "/account/", "/dashboard/"];

    private async Task ApplyLoginOptionsAsync(LoginViewModel model, CancellationToken cancellationToken)
    {
        model.IsWindowsLoginAvailable = _options.EnableWindowsAuth;

        try
        {
            // The setup notice is shown only when the store reports no users at all.
            model.IsFirstRunAvailable = !await _webUserContext.Value.HasAnyUserAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            // Configuration database not reachable yet: the first-run notice stays hidden.
            _logger.LogWarning(ex, "Could not determine whether the first-run setup is still open.");
            model.IsFirstRunAvailable = false;
        }
    }

    /// <summary>
    /// Locked and Disabled get their own messages, and every other outcome shares one generic text.
    /// </summary>
    private static string DescribeFailure(WebUserAuthenticationOutcome outcome) => outcome switch
    {
        WebUserAuthenticationOutcome.Locked => "Das Konto ist vorübergehend gesperrt. Bitte versuchen Sie es später erneut.",
        WebUserAuthenticationOutcome.Disabled => "Das Konto ist deaktiviert.",
        _ => "Benutzername oder Passwort ist nicht korrekt."
    };
}
