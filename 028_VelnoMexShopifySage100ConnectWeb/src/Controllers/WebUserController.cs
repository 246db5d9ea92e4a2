/*
 * Manages the accounts that may sign in to the administration UI: listing, creating, editing and
 * deleting them through the web-user context. For local accounts the authenticator hashes the
 * password on create, and on edit only when a new password is typed. New accounts of other login
 * types get no hash. An edit keeps user name, login type and creation time from the stored record
 * and takes role, display name, enabled flag and password from the form. Before an edit is stored,
 * the other enabled administrators are counted so the last one cannot lose the role or be
 * disabled; deletion refuses only the signed-in user's own account.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Security;
using VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors;
using VelnoMex.Shopify.Sage100Connect.Web.Models.WebUser;
using VelnoMex.Shopify.Sage100Connect.Web.Security;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Web.Controllers;

/// <summary>
/// Administration of the web UI's own administration accounts. Passwords are hashed
/// before they reach the context.
/// </summary>
public sealed class WebUserController : Controller
{
    /// <summary>
    /// Registry key of this page's descriptor; when none is registered the list answers 404.
    /// </summary>
    private const string DescriptorKey = "users";

    private readonly Lazy<IWebUserContext> _webUserContext;
    private readonly Lazy<IWebUserAuthenticator> _authenticator;
    private readonly IConfigTableDescriptorRegistry _registry;
    private readonly ILogger<WebUserController> _logger;

    public WebUserController(
        Lazy<IWebUserContext> webUserContext,
        Lazy<IWebUserAuthenticator> authenticator,
        IConfigTableDescriptorRegistry registry,
        ILogger<WebUserController> logger)
    {
        _webUserContext = webUserContext;
        _authenticator = authenticator;
        _registry = registry;
        _logger = logger;
    }

    [HttpGet("/users")]
    public async Task<IActionResult> Index(CancellationToken cancellationToken)
    {
        var descriptor = _registry.Find(DescriptorKey);
        if (descriptor is null)
            return NotFound();

        // A load failure, including one while resolving the lazy context, shows an empty list
        // marked as database unreachable instead of an error page.
        try
        {
            var users = await _webUserContext.Value.GetAllAsync(cancellationToken);
            return View(new WebUserListViewModel { Descriptor = descriptor, Users = users });
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Users could not be loaded.");

            return View(new WebUserListViewModel
            {
                Descriptor = descriptor,
                Users = Array.Empty<WebUser>(),
                DatabaseReachable = false
            });
        }
    }

    /// <summary>
    /// Create and edit share the Edit view; an empty model stands for a new account.
    /// </summary>
    [HttpGet("/users/create")]
    public IActionResult Create()
        => View("Edit", new WebUserEditViewModel());

    [HttpPost("/users/create")]
    public async Task<IActionResult> CreateConfirmed(
        WebUserEditViewModel model,
        CancellationToken cancellationToken)
    {
        // A password is required only for local accounts; the error joins model validation, so all
        // problems show together.
        if (model.LoginType == WebUserLoginType.Local && string.IsNullOrWhiteSpace(model.Password))
            ModelState.AddModelError(nameof(model.Password), "Für ein lokales Konto ist ein Passwort erforderlich.");

        if (!ModelState.IsValid)
            return View("Edit", model);

        // The user name is trimmed; a blank display name falls back to that trimmed name, while a
        // given display name is stored as entered.
        var user = new WebUser
        {
            UserName = model.UserName.Trim(),
            LoginType = model.LoginType,
            Role = model.Role,
            PasswordHash = model.LoginType == WebUserLoginType.Local
                ? _authenticator.Value.HashPassword(model.Password!)
                : null,
            DisplayName = string.IsNullOrWhiteSpace(model.DisplayName) ? model.UserName.Trim() : model.DisplayName,
            IsEnabled = model.IsEnabled
        };

        try
        {
            // Any insert failure is reported as a likely duplicate user name, and the form is
            // shown again with the entered values.
            await _webUserContext.Value.InsertAsync(user, cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not create user '{User}'.", user.UserName);
            model.ErrorMessage = "Das Konto konnte nicht angelegt werden. Existiert der Benutzername bereits?";
            return View("Edit", model);
        }

        _logger.LogInformation("Created administration account '{User}' ({LoginType}).", user.UserName, user.LoginType);
        TempData["StatusMessage"] = "Das Konto wurde angelegt.";
        return RedirectToAction(nameof(Index));
    }

    [HttpGet("/users/edit/{id:guid}")]
    public async Task<IActionResult> Edit(Guid id, CancellationToken cancellationToken)
    {
        var user = await _webUserContext.Value.FindByIdAsync(id, cancellationToken);
        if (user is null)
            return NotFound();

        // Password is left empty, so the form starts blank and submitting it blank keeps the
        // current hash.
        return View(new WebUserEditViewModel
        {
            WebUserUId = user.WebUserUId,
            UserName = user.UserName,
            LoginType = user.LoginType,
            Role = user.Role,
            DisplayName = user.DisplayName,
            IsEnabled = user.IsEnabled
        });
    }

    [HttpPost("/users/edit/{id:guid}")]
    public async Task<IActionResult> EditConfirmed(
       Guid id,
       WebUserEditViewModel model,
       CancellationToken cancellationToken)
    {
        var existing = await _webUserContext.Value.FindByIdAsync(id, cancellationToken);
        if (existing is null)
            return NotFound();

        // On invalid input, the fields the form cannot change are restored from the stored record
        // before the view is shown again.
        if (!ModelState.IsValid)
        {
            model.WebUserUId = id;
            model.UserName = existing.UserName;
            model.LoginType = existing.LoginType;
            return View("Edit", model);
        }

        // Never allow de-escalating / disabling the last remaining administrator.
        if (await IsLastAdminBeingRemovedAsync(existing, model, cancellationToken))
        {
            model.WebUserUId = id;
            model.UserName = existing.UserName;
            model.LoginType = existing.LoginType;
            model.ErrorMessage = "Das ist das letzte aktive Administrator-Konto. Bitte zuerst ein weiteres Administrator-Konto anlegen, bevor dieses zum Kunden gemacht oder deaktiviert wird.";
            return View("Edit", model);
        }

        // A local account submitted with an empty password keeps existing.PasswordHash. An account
        // of any other login type keeps its stored hash even if a password is typed.
        var passwordHash = existing.LoginType == WebUserLoginType.Local
              && !string.IsNullOrWhiteSpace(model.Password)
       ? _authenticator.Value.HashPassword(model.Password)
       : existing.PasswordHash;

        // Identity fields come from the stored record, so the form cannot rename an account or
        // switch its login type.
        var user = new WebUser
        {
            WebUserUId = existing.WebUserUId,
            UserName = existing.UserName,
            LoginType = existing.LoginType,
            Role = model.Role,
            PasswordHash = passwordHash,
            DisplayName = model.DisplayName,
            IsEnabled = model.IsEnabled,
            CreatedAt = existing.CreatedAt
        };

        await _webUserContext.Value.UpdateAsync(user, cancellationToken);

        _logger.LogInformation("Updated administration account '{User}'.", existing.UserName);
        TempData["StatusMessage"] = "Das Konto wurde gespeichert.";
        return RedirectToAction(nameof(Index));
    }

    [HttpPost("/users/delete/{id:guid}")]
    public async Task<IActionResult> Delete(Guid id, CancellationToken cancellationToken)
    {
        // The loaded user name is compared case-insensitively with the signed-in identity's name;
        // when the identity has no name nothing matches and the delete proceeds.
        var user = await _webUserContext.Value.FindByIdAsync(id, cancellationToken);
        if (user is null)
            return NotFound();

        // Never delete yourself.
        if (string.Equals(user.UserName, User.Identity?.Name, StringComparison.OrdinalIgnoreCase))
        {
            TempData["ErrorMessage"] = "Das eigene Konto kann nicht gelöscht werden.";
            return RedirectToAction(nameof(Index));
        }

        await _webUserContext.Value.DeleteAsync(id, cancellationToken);

        // Deletions are logged at warning level, unlike creates and updates.
        _logger.LogWarning("Deleted administration account '{User}'.", user.UserName);
        TempData["StatusMessage"] = "Das Konto wurde gelöscht.";
        return RedirectToAction(nameof(Index));
    }

    /// <summary>
    /// Removing the admin role from, or disabling, the last remaining enabled admin is never allowed.
    /// </summary>
    private async Task<bool> IsLastAdminBeingRemovedAsync(
        WebUser existing,
        WebUserEditViewModel? model,
        CancellationToken cancellationToken)
    {
        // A null model counts as not keeping the role, and so does a model that keeps Admin but is
        // disabled.
        var keepsAdminRole = model is not null
              && model.Role == WebUserRole.Admin
              && model.IsEnabled;

        // Accounts that are not admins, or that stay enabled admins, never need the count.
        if (existing.Role != WebUserRole.Admin || keepsAdminRole)
            return false;

        // Example: admins A (enabled) and B (disabled). Disabling A leaves 0 other enabled admins,
        // so the edit is refused; with B enabled the count is 1 and it passes. The edited account
        // is excluded by its id.
        var all = await _webUserContext.Value.GetAllAsync(cancellationToken);
        var remainingAdmins = all.Count(user =>
              user.WebUserUId != existing.WebUserUId
              && user is { Role: WebUserRole.Admin, IsEnabled: true });

        return remainingAdmins == 0;
    }
}
