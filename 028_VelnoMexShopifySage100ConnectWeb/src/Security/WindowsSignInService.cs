/*
 * Turns an authenticated Windows identity into a cookie-ready ClaimsPrincipal or a German denial
 * message. Group membership is checked first, and an account is then looked up by the identity
 * name. An enrolled Windows-type account wins and keeps its stored role; otherwise members of an
 * allowed group get an Admin principal, and an account is created for them if none exists. Store
 * failures during lookup, login recording or registration are logged and do not block sign-in.
 */
using System.Security.Claims;
using System.Security.Principal;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Security;

namespace VelnoMex.Shopify.Sage100Connect.Web.Security;

/// <summary>
/// Resolves Windows sign-in: enrolled accounts always resolve, while SSO users in
/// an authorized Windows group are auto-provisioned as administrators, the full access those groups are granted.
/// </summary>
public sealed class WindowsSignInService
{
    private readonly Lazy<IWebUserContext> _webUserContext;
    private readonly IWindowsGroupService _groupService;
    private readonly ILogger<WindowsSignInService> _logger;

    public WindowsSignInService(
        Lazy<IWebUserContext> webUserContext,
        IWindowsGroupService groupService,
        ILogger<WindowsSignInService> logger)
    {
        _webUserContext = webUserContext;
        _groupService = groupService;
        _logger = logger;
    }

    public async Task<WindowsSignInResult> ResolveAsync(WindowsIdentity identity, CancellationToken cancellationToken)
    {
        var userName = identity.Name;
        if (string.IsNullOrWhiteSpace(userName))
            return new WindowsSignInResult(null, "Es konnte kein Windows-Konto ermittelt werden.");

        // Evaluated before the lookup, so the group decision is ready even when the store lookup
        // throws and yields null.
        var inAllowedGroup = _groupService.IsInAllowedGroup(identity);
        var account = await TryFindAccountAsync(userName, cancellationToken);

        // An account with another login type, such as Local, falls through and is handled as if
        // there were no account.
        if (account is { LoginType: WebUserLoginType.Windows })
        {
            // A disabled enrolled account is denied even if its user is in an allowed group.
            if (!account.IsEnabled)
                return new WindowsSignInResult(null, "Das Windows-Konto ist deaktiviert.");

            await TryRecordLoginAsync(account.WebUserUId, cancellationToken);
            return new WindowsSignInResult(BuildPrincipal(userName, account.DisplayName, account.Role), null);
        }

        // The principal is Admin whether or not the registration below succeeds.
        if (inAllowedGroup)
        {
            await TryBootstrapAsync(userName, cancellationToken);
            return new WindowsSignInResult(BuildPrincipal(userName, null, WebUserRole.Admin), null);
        }

        _logger.LogWarning("Windows sign-in denied for '{User}': not enabled and not in an allowed group.", userName);
        return new WindowsSignInResult(null, "Das Windows-Konto ist nicht für die Administration freigeschaltet.");
    }

    private async Task<WebUser?> TryFindAccountAsync(string userName, CancellationToken cancellationToken)
    {
        try
        {
            return await _webUserContext.Value.FindByUserNameAsync(userName, cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Account lookup failed during Windows sign-in; relying on group membership.");
            return null;
        }
    }

    private async Task TryRecordLoginAsync(Guid webUserUId, CancellationToken cancellationToken)
    {
        try
        {
            await _webUserContext.Value.RecordLoginSuccessAsync(webUserUId, cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not record Windows login timestamp.");
        }
    }

    private async Task TryBootstrapAsync(string userName, CancellationToken cancellationToken)
    {
        try
        {
            // Looks the name up again at registration time; an existing record of any login type
            // stops the insert.
            if (await _webUserContext.Value.FindByUserNameAsync(userName, cancellationToken) is not null)
                return; // raced with an enrollment between lookup and registration

            await _webUserContext.Value.InsertAsync(
                new WebUser
                {
                    UserName = userName,
                    LoginType = WebUserLoginType.Windows,
                    Role = WebUserRole.Admin,
                    DisplayName = userName,
                    IsEnabled = true
                },
                cancellationToken);
            _logger.LogWarning("Auto-registered Windows account '{User}' from an allowed group.", userName);
        }
        catch (Exception ex)
        {
            // Race or transient failure — this login proceeds via group membership regardless.
            _logger.LogWarning(ex, "Could not auto-register Windows account '{User}'.", userName);
        }
    }

    /// <summary>
    /// Name and role use the standard ClaimTypes URIs, which ClaimsIdentity uses by default, so
    /// Identity.Name and IsInRole read these claims; the role text is the enum name, for example
    /// Admin.
    /// </summary>
    private static ClaimsPrincipal BuildPrincipal(string userName, string? displayName, WebUserRole role)
    {
        const string nameType = "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name";
        const string roleType = "http://schemas.microsoft.com/ws/2008/06/identity/claims/role";

        var claims = new List<Claim>
        {
            new(nameType, userName),
            new(roleType, role.ToString()),
            new("sage100connect:login-type", nameof(WebUserLoginType.Windows))
        };

        // The auto-registration path passes null here, so that principal carries no given-name
        // claim.
        if (!string.IsNullOrWhiteSpace(displayName))
            claims.Add(new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/givenname", displayName!));

        // A non-empty authentication type makes the identity count as authenticated.
        return new ClaimsPrincipal(new ClaimsIdentity(claims, "ConfigAdminCookie"));
    }
}
