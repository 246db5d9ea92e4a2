namespace VelnoMex.Shopify.Sage100Connect.Web.Security;

/// <summary>Result of authenticating a local web user.</summary>
public enum WebUserAuthenticationOutcome
{
    /// <summary>The credentials were accepted.</summary>
    Success,
    /// <summary>The user name or password is wrong, or the account does not exist.</summary>
    InvalidCredentials,
    /// <summary>The account is locked.</summary>
    Locked,
    /// <summary>The account is disabled.</summary>
    Disabled
}
