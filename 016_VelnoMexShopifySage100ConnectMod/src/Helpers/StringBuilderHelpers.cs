/*
 * Chainable StringBuilder extensions that append SQL SELECT and FROM clauses, each ending with a
 * line break. Each extension returns the same builder, so calls chain into multi-line query text.
 */
using System.Text;

namespace VelnoMex.Shopify.Sage100Connect.Model.ObjectCreation.Helpers;

public static class StringBuilderHelpers
{
    /// <summary>
    ///     SELECT columns
    /// </summary>
    /// <param name="stringBuilder"></param>
    /// <param name="columns"></param>
    /// <returns></returns>
    public static StringBuilder Select(this StringBuilder stringBuilder, string columns)
    {
        return stringBuilder.AppendLine($"SELECT {columns}");
    }

    /// <summary>
    ///     FROM tableName (NOLOCK)
    /// </summary>
    /// <param name="stringBuilder"></param>
    /// <param name="tableName"></param>
    /// <param name="noLock"></param>
    /// <returns></returns>
    public static StringBuilder From(this StringBuilder stringBuilder, string tableName, bool noLock = true)
    {
        // For example, From("T") appends "FROM T (NOLOCK)" and a line break. From("T", false)
        // appends "FROM T" and a line break, and the table name is inserted as given.
        stringBuilder.Append($"FROM {tableName}");
        if (noLock)
            stringBuilder.Append(" (NOLOCK)");
        return stringBuilder.AppendLine();
    }
}
