/*
 * Reports how a configuration write ended. The private constructor leaves the four static
 * factories as the only way to build one, and each factory fixes the outcome and which fields
 * carry data.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;
public sealed class ConfigWriteResult
{
    public ConfigWriteOutcome Outcome { get; }
    public int AffectedRows { get; }
    public int? SqlErrorNumber { get; }
    public string? RawError { get; }

    private ConfigWriteResult(ConfigWriteOutcome outcome, int affectedRows, int? sqlErrorNumber, string? rawError)
    {
        Outcome = outcome;
        AffectedRows = affectedRows;
        SqlErrorNumber = sqlErrorNumber;
        RawError = rawError;
    }

    /// <summary>
    /// Success always reports exactly one affected row.
    /// </summary>
    public static ConfigWriteResult Success() =>
        new(ConfigWriteOutcome.Success, 1, null, null);

    public static ConfigWriteResult NotFound() =>
        new(ConfigWriteOutcome.NotFound, 0, null, null);

    /// <summary>
    /// Ambiguous keeps the row count passed in, while the other factories fix it.
    /// </summary>
    public static ConfigWriteResult Ambiguous(int affectedRows) =>
        new(ConfigWriteOutcome.Ambiguous, affectedRows, null, null);

    /// <summary>
    /// Only SqlError sets the error number and raw text. Every other factory leaves both null.
    /// </summary>
    public static ConfigWriteResult SqlError(int sqlErrorNumber, string rawError) =>
        new(ConfigWriteOutcome.SqlError, 0, sqlErrorNumber, rawError);
}
