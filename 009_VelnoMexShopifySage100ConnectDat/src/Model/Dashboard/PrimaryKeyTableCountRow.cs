/*
 * Gives a table's row count, with flags for whether the count is approximate and whether the table
 * exists.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Dashboard;
public sealed class PrimaryKeyTableCountRow
{
    public string TableName { get; init; } = string.Empty;
    public long RowCount { get; init; }
    public bool IsApproximate { get; init; }
    public bool Exists { get; init; }
}
