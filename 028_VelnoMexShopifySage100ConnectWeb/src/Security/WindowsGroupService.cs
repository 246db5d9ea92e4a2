/*
 * Decides whether a Windows identity belongs to any group listed in AllowedGroups, which is read
 * fresh from options on each call. On non-Windows hosts it logs an error and answers false.
 * Otherwise each entry is resolved to a SID and checked against the identity's principal, stopping
 * at the first match.
 */
using System.Runtime.Versioning;
using System.Security.Principal;
using VelnoMex.Shopify.Sage100Connect.Web.Configuration;
using Microsoft.Extensions.Options;

namespace VelnoMex.Shopify.Sage100Connect.Web.Security;

/// <summary>
/// Resolves Windows group membership for an authenticated identity.
/// </summary>
public sealed class WindowsGroupService : IWindowsGroupService
{
    private readonly IOptionsMonitor<ConfigAdminAuthorizationOptions> _options;
    private readonly ILogger<WindowsGroupService> _logger;

    public WindowsGroupService(
        IOptionsMonitor<ConfigAdminAuthorizationOptions> options,
        ILogger<WindowsGroupService> logger)
    {
        _options = options;
        _logger = logger;
    }

    public bool IsInAllowedGroup(WindowsIdentity identity)
    {
        if (!OperatingSystem.IsWindows())
        {
            _logger.LogError("Windows group membership can only be evaluated on Windows.");
            return false;
        }

        return IsMemberOfAny(identity, _options.CurrentValue.AllowedGroups);
    }

    [SupportedOSPlatform("windows")]
    private bool IsMemberOfAny(WindowsIdentity identity, IReadOnlyCollection<string> groups)
    {
        var principal = new WindowsPrincipal(identity);
        // An empty list yields false, and the order of entries only affects how soon a match is
        // found.
        foreach (var group in groups)
        {
            if (IsMemberOf(principal, group))
                return true;
        }

        return false;
    }

    [SupportedOSPlatform("windows")]
    private bool IsMemberOf(WindowsPrincipal principal, string group)
    {
        try
        {
            // Entries beginning with S-1- are parsed directly as SID strings, and anything else is
            // translated from an account name such as DOMAIN\Group.
            var sid = group.StartsWith("S-1-", StringComparison.OrdinalIgnoreCase)
                ? new SecurityIdentifier(group)
                : (SecurityIdentifier)new NTAccount(group).Translate(typeof(SecurityIdentifier));

            return principal.IsInRole(sid);
        }
        catch (Exception ex)
        {
            // An unparsable or unresolvable entry is logged and counts as no match, so the
            // remaining entries are still tried.
            _logger.LogError(ex, "Could not resolve allowed group '{Group}'.", group);
            return false;
        }
    }
}
