/*
 * Pairs the outcome of a credential check with the matched portal user, which may be null.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Security;

namespace VelnoMex.Shopify.Sage100Connect.Web.Security;

public sealed record WebUserAuthenticationResult(
    WebUserAuthenticationOutcome Outcome,
    WebUser? User);
