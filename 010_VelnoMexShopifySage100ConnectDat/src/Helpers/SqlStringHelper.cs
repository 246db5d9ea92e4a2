using System.Text;

namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Helpers;

public static class SqlStringHelper
{
    /// <summary>Appends a condition, joined to those before it by " AND ".</summary>
    public static StringBuilder ClauseAnd(this StringBuilder builder, string clause) =>
        builder.Append(builder.Length > 0 ? " AND " : "").Append(clause);

    /// <summary>Appends an item, separated from those before it by ", ".</summary>
    public static StringBuilder ClauseCommaSeparated(this StringBuilder builder, string item) =>
        builder.Append(builder.Length > 0 ? ", " : "").Append(item);

    /// <summary>The value as a quoted unicode SQL literal, or NULL; see <see cref="StaticSqlHelper.ToSqlString"/>.</summary>
    public static string ToSqlString(this string? value) => StaticSqlHelper.ToSqlString(value);
}
