using System.Data;

namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Helpers;

/// <summary>
/// Reads a column of a row through <see cref="ConversionHelper"/>, so DBNull gives the type's empty value.
/// </summary>
public static class DataRowExtensions
{
    public static string ToString(this DataRow row, string columnName) => ConversionHelper.ToString(row[columnName]);

    public static short ToInt16(this DataRow row, string columnName) => ConversionHelper.ToInt16(row[columnName]);

    public static int ToInt32(this DataRow row, string columnName) => ConversionHelper.ToInt32(row[columnName]);

    public static int? ToNullableInt32(this DataRow row, string columnName) => ConversionHelper.ToNullableInt32(row[columnName]);

    public static Guid ToGuid(this DataRow row, string columnName) => ConversionHelper.ToGuid(row[columnName]);

    public static DateTime ToDateTime(this DataRow row, string columnName) => ConversionHelper.ToDateTime(row[columnName]);

    public static bool ToBoolean(this DataRow row, string columnName) => ConversionHelper.ToBoolean(row[columnName]);

    public static byte? ToByte(this DataRow row, string columnName) => ConversionHelper.ToNullableByte(row[columnName]);

    public static object ToObject(this DataRow row, string columnName) => ConversionHelper.ToObject(row[columnName]);

    /// <summary>Reads an enum stored by its number or by its name.</summary>
    public static TEnum ToEnum<TEnum>(this DataRow row, string columnName) where TEnum : struct, Enum =>
        row[columnName] is string name
            ? ConversionHelper.ToEnumTyp<TEnum>(name)
            : (TEnum)Enum.ToObject(typeof(TEnum), ConversionHelper.ToInt32(row[columnName]));

    /// <summary>A number of seconds as a time span.</summary>
    public static TimeSpan ToTimeSpan(this int seconds) => TimeSpan.FromSeconds(seconds);
}
