/*
 * Classifies SqlException numbers. The numbers 2601 and 2627 count as unique key violations, and
 * 229, 297 and 300 count as permission denied.
 */
using Microsoft.Data.SqlClient;

namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Database;

public static class SqlErrorNumbers
{
    public static bool IsUniqueKeyViolation(
        SqlException exception)
    {
        return exception.Number is 2601
            or 2627;
    }

    private static readonly int[] PermissionDeniedNumbers =
    [
        229,
        297,
        300,
    ];

    public static bool IsPermissionDenied(
        SqlException exception)
    {
        // Delegates to the int overload, so an error number obtained without an exception can be
        // checked the same way.
        return IsPermissionDenied(
            exception.Number);
    }

    public static bool IsPermissionDenied(
        int errorNumber)
    {
        // Does a linear scan over the three-entry array; any other number, 0 included, gives
        // false.
        return PermissionDeniedNumbers.Contains(
            errorNumber);
    }
}
