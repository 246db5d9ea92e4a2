/*
 * Converts nullable values for SQL parameters, replacing null with DBNull.Value. The Int16 and
 * Int32 methods accept any object and convert non-null values through ConversionHelper; the others
 * pass non-null values through unchanged.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Helpers;

/// <summary>
/// Turns values into SqlParameter values: null becomes DBNull.
/// </summary>
public static class DBConversionHelper
{
    public static object ToString(string? value) => value ?? (object)DBNull.Value;

    public static object ToInt16(object? value) => value is null ? DBNull.Value : ConversionHelper.ToInt16(value);

    public static object ToInt32(object? value) => value is null ? DBNull.Value : ConversionHelper.ToInt32(value);

    public static object ToInt64(long? value) => value ?? (object)DBNull.Value;

    public static object ToDateTime(DateTime? value) => value ?? (object)DBNull.Value;
}
