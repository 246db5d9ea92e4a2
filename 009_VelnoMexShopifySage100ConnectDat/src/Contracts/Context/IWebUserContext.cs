using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Security;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;

/// <summary>
/// Logical CRUD on the GUI access register, scoped to the context's own connection binding
/// — no mandant parameter anywhere, mirroring <see cref="IOrderTranslationContext"/>.
/// </summary>
public interface IWebUserContext
{
    Task<IReadOnlyList<WebUser>> GetAllAsync(CancellationToken cancellationToken);

    /// <summary>Every column, including the password hash — callers discard the hash unless verifying.</summary>
    Task<WebUser?> FindByUserNameAsync(string userName, CancellationToken cancellationToken);

    Task<WebUser?> FindByIdAsync(Guid webUserUId, CancellationToken cancellationToken);

    /// <summary>True when at least one account can authenticate with a local password.</summary>
    Task<bool> HasAnyLocalUserAsync(CancellationToken cancellationToken);

    /// <summary>True when at least one account of any sign-in method exists.</summary>
    Task<bool> HasAnyUserAsync(CancellationToken cancellationToken);

    Task<Guid> InsertAsync(WebUser user, CancellationToken cancellationToken);

    Task UpdateAsync(WebUser user, CancellationToken cancellationToken);

    Task DeleteAsync(Guid webUserUId, CancellationToken cancellationToken);

    /// <summary>A successful login: stamp last-login, zero the streak.</summary>
    Task RecordLoginSuccessAsync(Guid webUserUId, CancellationToken cancellationToken);

    /// <summary>
    /// A failed login: the failure count goes up; at the threshold the account locks.
    /// </summary>
    Task RecordLoginFailureAsync(Guid webUserUId, int lockoutThreshold, DateTime lockedUntil, CancellationToken cancellationToken);
}
