/*
 * Holds a Windows sign-in's principal or the reason it was denied.
 */
using System.Security.Claims;

namespace VelnoMex.Shopify.Sage100Connect.Web.Security;

public sealed record WindowsSignInResult(
    ClaimsPrincipal? Principal,
    string? DeniedReason)
{
    /// <summary>
    /// Depends only on Principal; DeniedReason is ignored.
    /// </summary>
    public bool IsAuthorized => this.Principal is not null;
}
