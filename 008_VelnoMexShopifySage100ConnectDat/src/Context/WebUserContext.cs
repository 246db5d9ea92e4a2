/*
 * Reads and writes rows of [dbo].[SC_Config_WebUsers] by building queries from the injected
 * factory and running them through the DataProvider helpers it inherits. Lookups return the first
 * matching row, listing returns every user in name order, and the two existence checks turn a row
 * count into a bool. Inserts fill in an id when the caller left it empty and always start the
 * failure counter at zero. The two login-recording methods keep FailedLoginCount and LockedUntil
 * in step: success clears both, and failure raises the count and sets a lock once it reaches the
 * threshold.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Security;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context;

/// <summary>
/// Data context for <c>[dbo].[SC_Config_WebUsers]</c> — the Web Portal's user store.
/// </summary>
public sealed class WebUserContext(IDatabaseContext databaseContext, IQueryBuilderFactory queryBuilderFactory)
    : DataProvider(databaseContext, queryBuilderFactory), IWebUserContext
{
    /// <summary>
    /// Sorted by UserName; a null from GetResultsAsync becomes an empty array, so callers get an
    /// empty list rather than null when the table has no rows.
    /// </summary>
    public async Task<IReadOnlyList<WebUser>> GetAllAsync(CancellationToken cancellationToken)
    {
        SelectQueryBuilder<WebUser> builder = QueryBuilderFactory.GetSelectBuilder<WebUser>("[", "]")
                                                                 .Select()
                                                                 .AppendLine("ORDER BY [UserName]");
        return await GetResultsAsync<WebUser>(builder) ?? Array.Empty<WebUser>();
    }

    /// <summary>
    /// Matches UserName by equality, so whether the match ignores case depends on the column's
    /// collation in SQL Server.
    /// </summary>
    public async Task<WebUser?> FindByUserNameAsync(string userName, CancellationToken cancellationToken)
    {
        SelectQueryBuilder<WebUser> builder = QueryBuilderFactory.GetSelectBuilder<WebUser>("[", "]")
                                                                 .Select()
                                                                 .Where(x => x.UserName, "=", userName);
        return await GetFirstResultAsync<WebUser>(builder);
    }

    public async Task<WebUser?> FindByIdAsync(Guid webUserUId, CancellationToken cancellationToken)
    {
        SelectQueryBuilder<WebUser> builder = QueryBuilderFactory.GetSelectBuilder<WebUser>("[", "]")
                                                                 .Select()
                                                                 .Where(x => x.WebUserUId, "=", webUserUId);
        return await GetFirstResultAsync<WebUser>(builder);
    }

    /// <summary>
    /// Counts only users whose LoginType is Local; a table that holds only users of other login
    /// types yields 0, so this returns false.
    /// </summary>
    public async Task<bool> HasAnyLocalUserAsync(CancellationToken cancellationToken)
    {
        SqlQueryBuilder<WebUser> builder = QueryBuilderFactory.GetSqlBuilder<WebUser>()
                                                              .SelectCount()
                                                              .From("[dbo].[SC_Config_WebUsers]")
                                                              .Where(x => x.LoginType, WebUserLoginType.Local);
        return await GetFirstResultAsync<int>(builder) > 0;
    }

    /// <summary>
    /// Counts every row whatever its login type, so this is true whenever HasAnyLocalUserAsync is
    /// true, but not the other way round.
    /// </summary>
    public async Task<bool> HasAnyUserAsync(CancellationToken cancellationToken)
    {
        SqlQueryBuilder<WebUser> builder = QueryBuilderFactory.GetSqlBuilder<WebUser>()
                                                              .SelectCount()
                                                              .From("[dbo].[SC_Config_WebUsers]");
        return await GetFirstResultAsync<int>(builder) > 0;
    }

    public async Task<Guid> InsertAsync(WebUser user, CancellationToken cancellationToken)
    {
        // An empty id is replaced with a new Guid, and that id is what the method returns, so
        // callers should use the returned value rather than user.WebUserUId.
        Guid webUserUId = user.WebUserUId == Guid.Empty ? Guid.NewGuid() : user.WebUserUId;
        // The enums are stored as their short values, and FailedLoginCount is fixed at 0 no matter
        // what the user object holds; CreatedAt uses local time.
        Dictionary<string, object?> values = new()
        {
            ["WebUserUId"]       = webUserUId,
            ["UserName"]         = user.UserName,
            ["LoginType"]        = (short)user.LoginType,
            ["Role"]             = (short)user.Role,
            ["PasswordHash"]     = user.PasswordHash,
            ["DisplayName"]      = user.DisplayName,
            ["IsEnabled"]        = user.IsEnabled,
            ["FailedLoginCount"] = 0,
            ["CreatedAt"]        = DateTime.Now
        };
        // The names are sorted case-insensitively and wrapped in brackets, so the list starts
        // [CreatedAt], [DisplayName], [FailedLoginCount].
        string[] columns = values.Keys.OrderBy(column => column, StringComparer.OrdinalIgnoreCase)
                                 .Select(column => $"[{column}]")
                                 .ToArray();
        SqlQueryBuilder builder = QueryBuilderFactory.GetSqlBuilder()
                                                     .InsertInto("[dbo].[SC_Config_WebUsers]", columns)
                                                     .Values(values);
        await ExecuteAsync(builder);
        return webUserUId;
    }

    /// <summary>
    /// Only these five columns change; UserName, LoginType and the login counters stay as they are.
    /// PasswordHash is always overwritten, so callers must pass the current hash to keep it.
    /// </summary>
    public async Task UpdateAsync(WebUser user, CancellationToken cancellationToken)
    {
        Dictionary<string, object?> values = new()
        {
            ["DisplayName"]  = user.DisplayName,
            ["IsEnabled"]    = user.IsEnabled,
            ["Role"]         = (short)user.Role,
            ["PasswordHash"] = user.PasswordHash,
            ["ModifiedAt"]   = DateTime.Now
        };
        // The row is chosen by WebUserUId alone, and an id that matches no row changes nothing.
        SqlQueryBuilder<WebUser> builder = QueryBuilderFactory.GetSqlBuilder<WebUser>()
                                                              .UpdateParameters("[dbo].[SC_Config_WebUsers]", values)
                                                              .Where(x => x.WebUserUId, user.WebUserUId);
        await ExecuteAsync(builder);
    }

    public async Task DeleteAsync(Guid webUserUId, CancellationToken cancellationToken)
    {
        DeleteQueryBuilder<WebUser> builder = QueryBuilderFactory.GetDeleteBuilder<WebUser>("[", "]")
                                                                 .Delete()
                                                                 .Where(x => x.WebUserUId, "=", webUserUId);
        await ExecuteAsync(builder);
    }

    /// <summary>
    /// A successful login resets the failure count, clears any lock, and stamps LastLoginAt and
    /// ModifiedAt with the same local-time source.
    /// </summary>
    public async Task RecordLoginSuccessAsync(Guid webUserUId, CancellationToken cancellationToken)
    {
        SqlQueryBuilder<WebUser> builder = QueryBuilderFactory.GetSqlBuilder<WebUser>()
                                                              .UpdateParameters("[dbo].[SC_Config_WebUsers]",
                                                                                new Dictionary<string, object?>
                                                                                {
                                                                                    ["FailedLoginCount"] = 0,
                                                                                    ["LockedUntil"]      = null,
                                                                                    ["LastLoginAt"]      = DateTime.Now,
                                                                                    ["ModifiedAt"]       = DateTime.Now
                                                                                })
                                                              .Where(x => x.WebUserUId, webUserUId);
        await ExecuteAsync(builder);
    }

    public async Task RecordLoginFailureAsync(Guid webUserUId,
                                              int lockoutThreshold,
                                              DateTime lockedUntil,
                                              CancellationToken cancellationToken)
    {
        SqlQueryBuilder builder = QueryBuilderFactory.GetSqlBuilder<WebUser>()
                                                     .Update("[dbo].[SC_Config_WebUsers]")
                                                     .AppendLine("SET [FailedLoginCount] = [FailedLoginCount] + 1")
                                                     .AppendLine("  , [ModifiedAt] = @pModifiedAt")
                                                     .AppendLine("  , [LockedUntil] = CASE WHEN [FailedLoginCount] + 1 >= @pThreshold THEN @pLockedUntil ELSE [LockedUntil] END")
                                                     .WhereParameter("WebUserUId", "=", "pWebUserUId", webUserUId);
        // These names must match the @p placeholders written in the SQL text above; the WebUserUId
        // parameter is already added by WhereParameter.
        builder.Parameters.Add("pModifiedAt", DateTime.Now);
        builder.Parameters.Add("pThreshold", lockoutThreshold);
        builder.Parameters.Add("pLockedUntil", lockedUntil);
        await ExecuteAsync(builder);
    }
}
