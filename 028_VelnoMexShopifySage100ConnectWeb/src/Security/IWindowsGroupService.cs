using System.Security.Principal;

namespace VelnoMex.Shopify.Sage100Connect.Web.Security;

/// <summary>
/// Checks whether a Windows identity belongs to one of the configured administration groups.
/// </summary>
public interface IWindowsGroupService
{
    /// <summary>
    /// Determines whether the identity is a member of at least one allowed group.
    /// </summary>
    bool IsInAllowedGroup(WindowsIdentity identity);
}
