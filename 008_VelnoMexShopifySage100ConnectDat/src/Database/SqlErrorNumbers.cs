/*
 * Tells whether a SQL Server exception is a unique-key violation, judged only by its error number.
 */
using Microsoft.Data.SqlClient;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Database;

internal static class SqlErrorNumbers
{
    public static bool IsUniqueKeyViolation(SqlException exception)
    {
        var number = exception.Number;
        // 2601 means a duplicate key in a unique index; 2627 means a primary key or unique
        // constraint violation.
        return number is 2601 or 2627;
    }
}
