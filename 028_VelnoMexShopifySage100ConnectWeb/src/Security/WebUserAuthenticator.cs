/*
 * Checks a user name and password against the WebUser store and returns an outcome, plus the
 * account when one was found. AuthenticateLocalAsync checks in order: it rejects unknown,
 * non-local or hashless accounts, then disabled ones, then locked ones, and only then verifies the
 * password. Each early rejection still runs one hash verification against a precomputed dummy
 * hash, so rejected attempts cost similar time whether or not the account exists. A wrong password
 * records a failure using the configured lockout settings, and a match records the login. The
 * store sits behind Lazy and is first resolved on the first lookup.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Security;
using VelnoMex.Shopify.Sage100Connect.Web.Configuration;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Options;

namespace VelnoMex.Shopify.Sage100Connect.Web.Security;

/// <summary>
/// Verifies sign-in attempts against the context-backed <c>WebUser</c> account store.
/// </summary>
public sealed class WebUserAuthenticator : IWebUserAuthenticator
{
    private readonly Lazy<IWebUserContext> _webUserContext;
    private readonly IPasswordHasher<WebUser> _passwordHasher;
    private readonly IOptionsMonitor<ConfigAdminAuthorizationOptions> _options;
    private readonly TimeProvider _timeProvider;
    /// <summary>
    /// Hash of a fixed throwaway password, computed once in the constructor and used only as the
    /// comparison target in VerifyDummy.
    /// </summary>
    private readonly string _dummyHash;

    public WebUserAuthenticator(
        Lazy<IWebUserContext> webUserContext,
        IPasswordHasher<WebUser> passwordHasher,
        IOptionsMonitor<ConfigAdminAuthorizationOptions> options,
        TimeProvider timeProvider)
    {
        _webUserContext = webUserContext;
        _passwordHasher = passwordHasher;
        _options = options;
        _timeProvider = timeProvider;
        _dummyHash = passwordHasher.HashPassword(CreateDummyUser(), "not-a-real-password");
    }

    /// <summary>
    /// Hashes against a placeholder user, so a hash can be produced before any WebUser record
    /// exists.
    /// </summary>
    public string HashPassword(string password)
    {
        return _passwordHasher.HashPassword(CreateDummyUser(), password);
    }

    public async Task<WebUserAuthenticationResult> AuthenticateLocalAsync(
        string userName,
        string password,
        CancellationToken cancellationToken)
    {
        var user = await _webUserContext.Value.FindByUserNameAsync(userName, cancellationToken);

        if (user is null || user.LoginType is not WebUserLoginType.Local || user.PasswordHash is null)
        {
            VerifyDummy(password);
            return new WebUserAuthenticationResult(WebUserAuthenticationOutcome.InvalidCredentials, null);
        }

        if (!user.IsEnabled)
        {
            VerifyDummy(password);
            return new WebUserAuthenticationResult(WebUserAuthenticationOutcome.Disabled, user);
        }

        // A lock ending exactly now counts as expired, because only a LockedUntil strictly after
        // the current UTC time blocks sign-in.
        if (user.LockedUntil.HasValue && user.LockedUntil.Value > _timeProvider.GetUtcNow().UtcDateTime)
        {
            VerifyDummy(password);
            return new WebUserAuthenticationResult(WebUserAuthenticationOutcome.Locked, user);
        }

        var verification = _passwordHasher.VerifyHashedPassword(user, user.PasswordHash, password);
        // Only Failed is rejected, so a result asking for a rehash still signs the user in.
        if (verification == PasswordVerificationResult.Failed)
        {
            await RecordFailureAsync(user, cancellationToken);
            return new WebUserAuthenticationResult(WebUserAuthenticationOutcome.InvalidCredentials, user);
        }

        await _webUserContext.Value.RecordLoginSuccessAsync(user.WebUserUId, cancellationToken);
        return new WebUserAuthenticationResult(WebUserAuthenticationOutcome.Success, user);
    }

    private async Task RecordFailureAsync(WebUser user, CancellationToken cancellationToken)
    {
        var options = _options.CurrentValue;
        // The lock end is always computed and passed along with LockoutThreshold to the store
        // call; for example, LockoutMinutes 15 at 10:00 UTC gives 10:15.
        var lockedUntil = _timeProvider.GetUtcNow().UtcDateTime.AddMinutes(options.LockoutMinutes);
        await _webUserContext.Value.RecordLoginFailureAsync(
            user.WebUserUId,
            options.LockoutThreshold,
            lockedUntil,
            cancellationToken);
    }

    private void VerifyDummy(string password)
    {
        _passwordHasher.VerifyHashedPassword(CreateDummyUser(), _dummyHash, password);
    }

    private static WebUser CreateDummyUser()
    {
        return new WebUser
        {
            UserName = string.Empty,
            LoginType = WebUserLoginType.Local
        };
    }
}
