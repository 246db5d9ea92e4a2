/*
 * Converts loosely typed values, such as fields read from a data source, into CLR primitives,
 * Guid, DateTime and strings, and maps between CLR types, System.Data.DbType values and SQL type
 * names. The plain converters fall back to a zero-like value (0, false, Guid.Empty, a DateTime of
 * zero ticks, empty text) when input is null, DBNull or cannot be converted, and their nullable
 * twins return null instead. Strings are parsed with TryParse, while other IConvertible values go
 * through their own IConvertible conversion, with most exceptions swallowed into the fallback.
 * ToType links the converters by looking up the target type in a static delegate table. The
 * remaining private static dictionaries back the DbType, SQL-name and default-value lookups and
 * are only read here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using DbType = System.Data.DbType;

namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Helpers;

/// <summary>
/// Stateless: every member is static, and the only shared data are the readonly dictionaries at the
/// end of the class.
/// </summary>
public static class ConversionHelper
{
    #region To Boolean

    /// <summary>
    /// Strings count as true when StringHelper.AreEqual matches "true" or when they parse as a
    /// non-zero Int32. Non-IConvertible input, including null, gives false.
    /// </summary>
    public static bool ToBoolean(object expression)
    {
        if (expression is not IConvertible value)
        {
            return false;
        }

        // Case order matters: the "true" test must come before the ToInt32 test, because "true"
        // does not parse as an integer and would otherwise be caught by the zero case.
        switch (value.GetTypeCode())
        {
            case TypeCode.String when StringHelper.AreEqual(expression as string, "true"):
                return true;

            // ToInt32 returns 0 both for "0" and for any text int.TryParse rejects, so "false",
            // "abc" and "1.5" all land here and give false.
            case TypeCode.String when ToInt32(expression as string) == 0:
            case TypeCode.Empty:
            case TypeCode.DBNull:
            case TypeCode.DateTime:
                return false;

            // Only strings that parse to a non-zero int reach this case, e.g. "5" or "-1".
            case TypeCode.String:
                return true;

            default:
                // Numbers and bool go through IConvertible.ToInt32, which rounds: a double 0.4
                // becomes 0 and gives false, 0.6 becomes 1 and gives true, and bool true becomes
                // 1.
                return value.ToInt32(CultureInfo.InvariantCulture) != 0;
        }
    }

    /// <summary>
    /// Like ToBoolean, but returns null rather than false for null, DBNull, DateTime, text that is
    /// neither "true", "false" nor an integer, and values whose ToInt32 throws.
    /// </summary>
    public static bool? ToNullableBoolean(object expression)
    {
        if (expression is not IConvertible value)
        {
            return null;
        }

        switch (value.GetTypeCode())
        {
            case TypeCode.String when StringHelper.AreEqual(expression as string, "true"):
                return true;

            case TypeCode.String when StringHelper.AreEqual(expression as string, "false"):
                return false;

            case TypeCode.String:
            {
                // Integer text decides the result: "0" gives false, "7" gives true, and "abc"
                // gives null because ToNullableInt32 rejects it.
                var result = ToNullableInt32(expression as string);
                return result.HasValue ? result != 0 : null;
            }

            default:
                {
                    try
                    {
                        // The empty catch turns any conversion failure, such as a double of 1e20
                        // overflowing Int32, into null.
                        return value.ToInt32(CultureInfo.InvariantCulture) != 0;
                    }
                    catch
                    {
                    }

                    return null;
                }

            // A switch matches by value, not position, so these types are handled here even though
            // the case follows default.
            case TypeCode.Empty:
            case TypeCode.DBNull:
            case TypeCode.DateTime:
                return null;
        }
    }

    #endregion

    #region To Byte / Byte[]

    /// <summary>
    /// byte.TryParse with the current culture rejects "256", "-1" and "1.5", and
    /// IConvertible.ToByte overflows on an int of 300; both paths give 0.
    /// </summary>
    public static byte ToByte(object expression)
    {
        if (expression is not IConvertible value)
        {
            return 0;
        }

        switch (value.GetTypeCode())
        {
            case TypeCode.String:
                if (!byte.TryParse(expression as string, out var result))
                {
                    return 0;
                }

                return result;

            default:
                try
                {
                    // Fractional input is rounded, so a double 3.7 gives 4.
                    return value.ToByte(null);
                }
                catch (Exception)
                {
                }

                return 0;

            case TypeCode.Empty:
            case TypeCode.DBNull:
            case TypeCode.DateTime:
                return 0;
        }
    }

    /// <summary>
    /// Same rules as ToByte; every failure jumps to the TypeCode.Empty case so a single return
    /// produces null.
    /// </summary>
    public static byte? ToNullableByte(object expression)
    {
        if (expression is not IConvertible value)
        {
            return null;
        }

        switch (value.GetTypeCode())
        {
            case TypeCode.String:
                if (!byte.TryParse(expression as string, out var result))
                {
                    goto case TypeCode.Empty;
                }

                return result;

            default:
                try
                {
                    return value.ToByte(null);
                }
                catch (Exception)
                {
                }

                goto case TypeCode.Empty;

            case TypeCode.Empty:
            case TypeCode.DBNull:
            case TypeCode.DateTime:
                return null;
        }
    }

    /// <summary>
    /// The as cast yields the same array instance for a byte[] and null for anything else,
    /// including strings and boxed numbers; no content conversion happens.
    /// </summary>
    public static byte[] ToByteArray(object expression)
    {
        try
        {
            return expression as byte[];
        }
        catch (Exception)
        {
        }

        return null;
    }

    #endregion

    #region To DateTime

    /// <summary>
    /// Only DateTime values and parsable strings give a real date; everything else, including a
    /// long holding ticks, gives new DateTime(0), which equals DateTime.MinValue.
    /// </summary>
    public static DateTime ToDateTime(object expression)
    {
        if (expression is not IConvertible value)
        {
            return new DateTime(0);
        }

        switch (value.GetTypeCode())
        {
            case TypeCode.DateTime:
                return (DateTime)expression;

            case TypeCode.String:
                // DateTime.TryParse uses the current culture, so the same day/month text can give
                // different dates under different culture settings.
                if (!DateTime.TryParse(expression as string, out var result))
                {
                    result = new DateTime(0);
                }

                return result;

            default:
                return new DateTime(0);
        }
    }

    /// <summary>
    /// Null for non-IConvertible input, unparsable strings and every type code other than DateTime
    /// and String; the break sends failed parses to the shared return null.
    /// </summary>
    public static DateTime? ToNullableDateTime(object expression)
    {
        if (expression is not IConvertible value)
        {
            return null;
        }

        switch (value.GetTypeCode())
        {
            case TypeCode.DateTime:
                return (DateTime)expression;

            case TypeCode.String:
                if (DateTime.TryParse(expression as string, out var result))
                {
                    return result;
                }

                break;
        }

        return null;
    }

    #endregion

    #region To Decimal

    public static decimal ToDecimal(object expression)
    {
        // Parses with the current culture; ToType reaches decimals through this overload via
        // TypeConversionMapping.
        return ToDecimal(expression, false);
    }

    public static decimal? ToNullableDecimal(object expression)
    {
        return ToNullableDecimal(expression, false);
    }

    /// <summary>
    /// Char and DateTime give zero, small integer types and decimal convert directly, strings are
    /// parsed with NumberStyles.Any, and other types such as long, double and bool use
    /// IConvertible.ToDecimal with failures giving zero.
    /// </summary>
    public static decimal ToDecimal(object expression, bool useInvariantCulture)
    {
        if (expression is not IConvertible value)
        {
            return decimal.Zero;
        }

        // Figure out the IFormatProvider to use
        IFormatProvider format = CultureInfo.CurrentCulture;

        // A true flag makes '.' the decimal separator and ',' the group separator regardless of
        // machine settings.
        if (useInvariantCulture)
        {
            format = CultureInfo.InvariantCulture;
        }

        switch (value.GetTypeCode())
        {
            // If no data, get out
            case TypeCode.Empty:
            case TypeCode.DBNull:
            // Only these types are appropriate
            case TypeCode.Char:
            case TypeCode.DateTime:
                return decimal.Zero;

            // These types can shift fast without conversion
            case TypeCode.SByte:
            case TypeCode.Byte:
            case TypeCode.Int16:
            case TypeCode.UInt16:
            case TypeCode.Int32:
            case TypeCode.UInt32:
            case TypeCode.Decimal:
                // IConvertible.ToDecimal on these integer types and decimal is exact; the provider
                // has no effect on them.
                return Convert.ToDecimal(expression, format);

            // Some non-fast track types
            case TypeCode.String:
                // NumberStyles.Any accepts signs, parentheses, group separators, exponents and the
                // culture's currency symbol, so "(1,250.5)" under the invariant culture gives
                // -1250.5.
                if (!decimal.TryParse(expression as string, NumberStyles.Any, format, out var outResult))
                {
                    return decimal.Zero;
                }

                return outResult;

            default:
                try
                {
                    // Reached by long, ulong, float, double and bool; double.NaN or values beyond
                    // decimal's range throw OverflowException, swallowed into zero, and bool true
                    // gives 1.
                    return value.ToDecimal(format);
                }
                catch (Exception)
                {
                }

                return decimal.Zero;
        }
    }

    /// <summary>
    /// Types without a case, and strings that fail TryParse, leave the switch and share the
    /// conversion attempt below.
    /// </summary>
    public static decimal? ToNullableDecimal(object expression, bool useInvariantCulture)
    {
        if (expression is not IConvertible value)
        {
            return null;
        }

        // Figure out the IFormatProvider to use
        IFormatProvider format = CultureInfo.CurrentCulture;

        if (useInvariantCulture)
        {
            format = CultureInfo.InvariantCulture;
        }

        decimal result;

        switch (value.GetTypeCode())
        {
            // If no data, get out
            case TypeCode.Empty:
            case TypeCode.DBNull:
            // Only these types are appropriate
            case TypeCode.Char:
            case TypeCode.DateTime:
                return null;

            // These types can shift fast without conversion
            case TypeCode.SByte:
            case TypeCode.Byte:
            case TypeCode.Int16:
            case TypeCode.UInt16:
            case TypeCode.Int32:
            case TypeCode.UInt32:
            case TypeCode.Decimal:
                return Convert.ToDecimal(expression, format);

            // Some non-fast track types
            case TypeCode.String:
                if (decimal.TryParse(expression as string, NumberStyles.Any, format, out result))
                {
                    return result;
                }

                break;
        }

        try
        {
            // A string that already failed TryParse with NumberStyles.Any is parsed here with the
            // narrower NumberStyles.Number, so it cannot succeed and ends in a catch; for long,
            // double or bool this is the real conversion.
            result = value.ToDecimal(format);
            return result;
        }
        catch (InvalidCastException)
        {
            // InvalidCastException propagates to the caller; every other exception, such as
            // OverflowException for double.NaN, yields null.
            throw;
        }
        catch
        {
        }

        return null;
    }

    #endregion

    #region To Double

    public static double ToDouble(object expression)
    {
        return ToDouble(expression, false);
    }

    public static double? ToNullableDouble(object expression)
    {
        return ToNullableDouble(expression, false);
    }

    /// <summary>
    /// Same case layout and fallbacks as ToDecimal(object, bool), with 0.0 as the fallback.
    /// </summary>
    public static double ToDouble(object expression, bool useInvariantCulture)
    {
        if (expression is not IConvertible value)
        {
            return 0.0;
        }

        // Figure out the IFormatProvider to use
        IFormatProvider format = CultureInfo.CurrentCulture;

        if (useInvariantCulture)
        {
            format = CultureInfo.InvariantCulture;
        }

        switch (value.GetTypeCode())
        {
            // If no data, get out
            case TypeCode.Empty:
            case TypeCode.DBNull:
            // Only these types are appropriate
            case TypeCode.Char:
            case TypeCode.DateTime:
                return 0.0;

            // These types can shift fast without conversion
            case TypeCode.SByte:
            case TypeCode.Byte:
            case TypeCode.Int16:
            case TypeCode.UInt16:
            case TypeCode.Int32:
            case TypeCode.UInt32:
            case TypeCode.Decimal:
                // Integer types convert exactly; a decimal with more significant digits than
                // double holds is rounded.
                return Convert.ToDouble(expression, format);

            // Some non-fast track types
            case TypeCode.String:
                // Exponent text is accepted, so "1.5E3" gives 1500.
                if (!double.TryParse(expression as string, NumberStyles.Any, format, out var outResult))
                {
                    return 0.0;
                }

                return outResult;

            default:
                try
                {
                    // Reached by long, ulong, float, double and bool, and by IConvertible types
                    // reporting TypeCode.Object; any exception gives 0.0.
                    return value.ToDouble(format);
                }
                catch (Exception)
                {
                }

                return 0.0;
        }
    }

    public static double? ToNullableDouble(object expression, bool useInvariantCulture)
    {
        if (expression is not IConvertible value)
        {
            return null;
        }

        // Figure out the IFormatProvider to use
        IFormatProvider format = CultureInfo.CurrentCulture;

        if (useInvariantCulture)
        {
            format = CultureInfo.InvariantCulture;
        }

        switch (value.GetTypeCode())
        {
            // These types can shift fast without conversion
            case TypeCode.SByte:
            case TypeCode.Byte:
            case TypeCode.Int16:
            case TypeCode.UInt16:
            case TypeCode.Int32:
            case TypeCode.UInt32:
            case TypeCode.Decimal:
                return Convert.ToDouble(expression, format);

            // Some non-fast track types
            case TypeCode.String:
            {
                if (double.TryParse(expression as string, NumberStyles.Any, format, out var result))
                {
                    return result;
                }

                goto default;
            }

            default:
                try
                {
                    return value.ToDouble(format);
                }
                catch (Exception)
                {
                }

                return null;
        }
    }

    #endregion

    #region To Int16

    /// <summary>
    /// Strings use short.TryParse with integer style, so "1.5" or "40000" give 0; other types use
    /// IConvertible.ToInt16, where an int 40000 overflows into 0 and a double 2.5 rounds to even,
    /// giving 2.
    /// </summary>
    public static short ToInt16(object expression)
    {
        if (expression is not IConvertible value)
        {
            return 0;
        }

        switch (value.GetTypeCode())
        {
            case TypeCode.Byte:
            case TypeCode.Int16:
                return value.ToInt16(null);

            case TypeCode.String:
                if (!short.TryParse(expression as string, out var result))
                {
                    return 0;
                }

                return result;

            default:
                try
                {
                    return value.ToInt16(null);
                }
                catch (Exception)
                {
                }

                return 0;

            case TypeCode.Empty:
            case TypeCode.DBNull:
            case TypeCode.DateTime:
                return 0;
        }
    }

    /// <summary>
    /// Same paths as ToInt16; parse failures and swallowed exceptions jump to the TypeCode.Empty
    /// case and return null.
    /// </summary>
    public static short? ToNullableInt16(object expression)
    {
        if (expression is not IConvertible value)
        {
            return null;
        }

        switch (value.GetTypeCode())
        {
            case TypeCode.Byte:
            case TypeCode.Int16:
                return value.ToInt16(null);

            case TypeCode.String:
                if (!short.TryParse(expression as string, out var result))
                {
                    goto case TypeCode.Empty;
                }

                return result;

            default:
                try
                {
                    return value.ToInt16(null);
                }
                catch (Exception)
                {
                }

                goto case TypeCode.Empty;

            case TypeCode.Empty:
            case TypeCode.DBNull:
            case TypeCode.DateTime:
                return null;
        }
    }

    #endregion

    #region To Int32

    /// <summary>
    /// Text and numbers are treated differently: the string "1.5" fails int.TryParse and gives 0,
    /// while the double 1.5 rounds to even and gives 2; values beyond the Int32 range give 0.
    /// </summary>
    public static int ToInt32(object expression)
    {
        if (expression is not IConvertible value)
        {
            return 0;
        }

        switch (value.GetTypeCode())
        {
            case TypeCode.String:
                // ToBoolean relies on this path, reading every rejected text as 0.
                if (!int.TryParse(expression as string, out var result))
                {
                    return 0;
                }

                return result;

            default:
                try
                {
                    return value.ToInt32(null);
                }
                catch (Exception)
                {
                }

                return 0;

            case TypeCode.Empty:
            case TypeCode.DBNull:
            case TypeCode.DateTime:
                return 0;
        }
    }

    public static int? ToNullableInt32(object expression)
    {
        if (expression is not IConvertible value)
        {
            return null;
        }

        switch (value.GetTypeCode())
        {
            case TypeCode.String:
                // ToNullableBoolean relies on this path to tell integer text from other text.
                if (!int.TryParse(expression as string, out var result))
                {
                    goto case TypeCode.Empty;
                }

                return result;

            default:
                try
                {
                    return value.ToInt32(null);
                }
                catch (Exception)
                {
                }

                goto case TypeCode.Empty;

            case TypeCode.Empty:
            case TypeCode.DBNull:
            case TypeCode.DateTime:
                return null;
        }
    }

    #endregion

    #region ToInt64

    // long  64bit 
    public static long ToInt64(object expression)
    {
        // Long counterpart of ToInt32: long.TryParse for strings, IConvertible.ToInt64 otherwise,
        // and 0L for null, DBNull, DateTime, rejected text or a swallowed overflow such as a
        // double of 1e20.
        if (expression is not IConvertible value)
        {
            return 0L;
        }

        switch (value.GetTypeCode())
        {
            case TypeCode.String:
                if (!long.TryParse(expression as string, out var result))
                {
                    return 0L;
                }

                return result;

            default:
                try
                {
                    return value.ToInt64(null);
                }
                catch (Exception)
                {
                }

                return 0L;

            case TypeCode.Empty:
            case TypeCode.DBNull:
            case TypeCode.DateTime:
                return 0L;
        }
    }

    /// <summary>
    /// Same paths as ToInt64, with null on every failure via the TypeCode.Empty case.
    /// </summary>
    public static long? ToNullableInt64(object expression)
    {
        if (expression is not IConvertible value)
        {
            return null;
        }

        switch (value.GetTypeCode())
        {
            case TypeCode.String:
                if (!long.TryParse(expression as string, out var result))
                {
                    goto case TypeCode.Empty;
                }

                return result;

            default:
                try
                {
                    return value.ToInt64(null);
                }
                catch (Exception)
                {
                }

                goto case TypeCode.Empty;

            case TypeCode.Empty:
            case TypeCode.DBNull:
            case TypeCode.DateTime:
                return null;
        }
    }

    #endregion

    #region ToSingle

    public static float ToSingle(object expression)
    {
        return ToSingle(expression, false);
    }

    public static float? ToNullableSingle(object expression)
    {
        return ToNullableSingle(expression, false);
    }

    public static float ToSingle(object expression, bool useInvariantCulture)
    {
        if (expression is not IConvertible value)
        {
            return 0.0f;
        }

        // Figure out the IFormatProvider to use
        IFormatProvider format = CultureInfo.CurrentCulture;

        if (useInvariantCulture)
        {
            format = CultureInfo.InvariantCulture;
        }

        switch (value.GetTypeCode())
        {
            // If no data, get out
            case TypeCode.Empty:
            case TypeCode.DBNull:
            // Only these types are appropriate
            case TypeCode.Char:
            case TypeCode.DateTime:
                return 0.0f;

            // These types can shift fast without conversion
            case TypeCode.SByte:
            case TypeCode.Byte:
            case TypeCode.Int16:
            case TypeCode.UInt16:
            case TypeCode.Int32:
            case TypeCode.UInt32:
            case TypeCode.Decimal:
                return Convert.ToSingle(expression, format);

            // Some non-fast track types
            case TypeCode.String:
                if (!float.TryParse(expression as string, NumberStyles.Any, format, out var result))
                {
                    return 0.0f;
                }

                return result;

            default:
                try
                {
                    // Reached by long, ulong, double and bool; a double beyond float's range
                    // becomes infinity rather than throwing.
                    return value.ToSingle(format);
                }
                catch (Exception)
                {
                }

                return 0.0f;
        }
    }

    /// <summary>
    /// DBNull, Char and DateTime fall to default, where ToSingle throws InvalidCastException and
    /// the catch returns null.
    /// </summary>
    public static float? ToNullableSingle(object expression, bool useInvariantCulture)
    {
        if (expression is not IConvertible value)
        {
            return null;
        }

        // Figure out the IFormatProvider to use
        IFormatProvider format = CultureInfo.CurrentCulture;

        if (useInvariantCulture)
        {
            format = CultureInfo.InvariantCulture;
        }

        switch (value.GetTypeCode())
        {
            // These types can shift fast without conversion
            case TypeCode.SByte:
            case TypeCode.Byte:
            case TypeCode.Int16:
            case TypeCode.UInt16:
            case TypeCode.Int32:
            case TypeCode.UInt32:
            case TypeCode.Decimal:
                return Convert.ToSingle(expression, format);

            // Some non-fast track types
            case TypeCode.String:
            {
                if (float.TryParse(expression as string, NumberStyles.Any, format, out var result))
                {
                    return result;
                }

                goto default;
            }

            default:
                try
                {
                    return value.ToSingle(format);
                }
                catch (Exception)
                {
                }

                return null;
        }
    }

    #endregion

    #region To Guid

    /// <summary>
    /// Formats any value with Convert.ToString and parses the text with the Guid constructor, so a
    /// Guid round-trips and text with or without braces or hyphens converts; anything else, such as
    /// a number, throws FormatException inside the try and gives Guid.Empty.
    /// </summary>
    public static Guid ToGuid(object expression)
    {
        if (expression == null || expression is DBNull)
        {
            return Guid.Empty;
        }

        try
        {
            return new Guid(Convert.ToString(expression) ?? "");
        }
        catch (Exception)
        {
        }

        return Guid.Empty;
    }

    /// <summary>
    ///     Turn the guid, if possible, otherwise return null.
    /// </summary>
    /// <param name="expression">The value.</param>
    /// <returns></returns>
    public static Guid? ToNullableGuid(object expression)
    {
        // Same conversion as ToGuid, with null in place of Guid.Empty for null, DBNull and text
        // the Guid constructor rejects.
        if (expression == null || expression is DBNull)
        {
            return null;
        }

        try
        {
            return new Guid(Convert.ToString(expression) ?? "");
        }
        catch (Exception)
        {
        }

        return null;
    }

    #endregion

    #region To String

    /// <summary>
    ///     To the string.
    /// </summary>
    /// <param name="expression">The expression.</param>
    /// <returns></returns>
    public static string ToString(object expression)
    {
        // Current culture and trimming; the string entry of TypeConversionMapping lands here.
        return ToString(expression, false);
    }


    /// <summary>
    /// Null and DBNull give empty text, bool gives "1" or "0" rather than "True" or "False", and
    /// other values go through Convert.ToString with the chosen culture, so decimal 1.5 gives "1,5"
    /// under de-DE and "1.5" invariant.
    /// </summary>
    public static string ToString(object expression, bool useInvariantCulture, bool trim = true)
    {
        if (expression == null || expression is DBNull)
        {
            return string.Empty;
        }

        IFormatProvider format = CultureInfo.CurrentCulture;

        if (useInvariantCulture)
        {
            format = CultureInfo.InvariantCulture;
        }

        if (expression is bool)
        {
            if (!Convert.ToBoolean(expression, format))
            {
                return "0";
            }

            return "1";
        }

        var result = Convert.ToString(expression, format);

        // With trimming on, whitespace-only text such as "   " ends up empty and returns
        // string.Empty.
        if (trim)
        {
            result = result?.Trim();
        }

        // Also covers Convert.ToString returning null, so the result is never null.
        if (!string.IsNullOrEmpty(result))
        {
            return result;
        }

        return string.Empty;
    }

    /// <summary>
    ///     To the untrimmed string.
    /// </summary>
    /// <param name="expression">The expression.</param>
    /// <param name="useInvariantCulture">if set to <c>true</c> [use invariant culture].</param>
    /// <returns></returns>
    public static string ToUntrimmedString(object expression, bool useInvariantCulture)
    {
        // Keeps surrounding spaces, so " A " stays " A ", while null and DBNull still give empty
        // text.
        return ToString(expression, useInvariantCulture, false);
    }

    /// <summary>
    ///     Ensure the return value is an object
    /// </summary>
    /// <param name="expression">The expression.</param>
    /// <returns></returns>
    public static object ToObject(object expression)
    {
        // Identity function; ToType returns through it when the target type has no converter.
        return expression;
    }

    #endregion

    #region To Type

    /// <summary>
    ///     Converts the expression to the given type.
    /// </summary>
    /// <param name="expression">The expression.</param>
    /// <param name="type">The type.</param>
    /// <returns></returns>
    public static object ToType(this object expression, Type type)
    {
        // Types without an entry, such as DateTimeOffset, TimeSpan or sbyte, return the input
        // unchanged rather than converting or throwing.
        if (!TypeConversionMapping.TryGetValue(type, out var func))
        {
            return ToObject(expression);
        }
        // The table stores delegates as object, so the dynamic call binds to Func<object, T> at
        // runtime and the result comes back boxed: ToType("42", typeof(int)) runs ToInt32 and
        // returns a boxed 42.
        dynamic typedResult = func;
        return typedResult(expression);
    }

    /// <summary>
    ///     Turn the value into a Dbtype, or DbType.Object.
    /// </summary>
    /// <param name="expression">The value.</param>
    /// <returns></returns>
    public static DbType ToDbType(object expression)
    {
        try
        {
            // Enum.Parse here is case-sensitive, so "Int32" gives DbType.Int32 while "int32"
            // throws and falls back to DbType.Object; numeric text is read as an underlying enum
            // value.
            return (DbType)Enum.Parse(typeof(DbType), ToString(expression));
        }
        catch
        {
            return DbType.Object;
        }
    }

    /// <summary>
    ///     To the CLR type.
    /// </summary>
    /// <param name="dbType">Type of the db.</param>
    /// <returns></returns>
    public static Type ToType(this DbType dbType)
    {
        // DbType values without an entry, such as DbType.Object, resolve to typeof(object).
        return DbTypeTypeMapping.GetValueOrDefault(dbType, typeof(object));
    }

    /// <summary>
    /// With nullable set, value types come back as Nullable&lt;T&gt; while string and byte[] stay
    /// unchanged: DbType.Int32 gives int? rather than int, and DbType.String gives string either
    /// way.
    /// </summary>
    public static Type ToType(DbType dbType, bool nullable)
    {
        if (nullable)
        {
            return DbTypeNullableTypeMapping.GetValueOrDefault(dbType, typeof(object));
        }

        return DbTypeTypeMapping.GetValueOrDefault(dbType, typeof(object));
    }

    /// <summary>
    /// Builds text naming the enum member: typeof(int) gives "DbType.Int32", typeof(DateTime) gives
    /// "DbType.DateTime2", and an unmapped type such as char gives "DbType.Object".
    /// </summary>
    public static string ToDbTypeString(Type type)
    {
        var dbType = TypeDbTypeMapping.GetValueOrDefault(type, DbType.Object);
        return $"{dbType.GetType().Name}.{dbType}";
    }

    /// <summary>
    ///     To the DbType.
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public static DbType ToDbType(Type type)
    {
        // Nullable and plain forms share a DbType, so typeof(int?) and typeof(int) both give
        // Int32; unmapped types give DbType.Object.
        return TypeDbTypeMapping.GetValueOrDefault(type, DbType.Object);
    }

    /// <summary>
    /// The TryGetValue result is ignored because the out value is already null on a miss, so
    /// DbType.Byte, DbType.Time or DbType.Object return null.
    /// </summary>
    public static string ToSqlDbTypeString(DbType type)
    {
        DbTypeSqlTypeMapping.TryGetValue(type, out var sqlDbType);
        return sqlDbType;
    }

    /// <summary>
    /// Returns a composite-format template: string.Format on the DbType.Decimal template with 18
    /// and 2 gives "DECIMAL(18, 2)"; unmapped types return null.
    /// </summary>
    public static string ToSqlDbTypeCreateString(DbType type)
    {
        DbTypeSqlTypeCreate.TryGetValue(type, out var sqlDbType);
        return sqlDbType;
    }

    /// <summary>
    /// Compares case-insensitively via ToUpperInvariant; every name in DbTypeSqlTypeMapping maps
    /// back to its key, and the extra names ROWVERSION, TIMESTAMP, TEXT and NTEXT fold into Binary,
    /// AnsiString or String.
    /// </summary>
    public static DbType ToDbType(this string sqlDbType)
    {
        switch (sqlDbType.ToUpperInvariant())
        {
            case "VARCHAR":
                return DbType.AnsiString;

            case "CHAR":
                return DbType.AnsiStringFixedLength;

            case "BLOB":
                return DbType.Binary;

            case "BIT":
                return DbType.Boolean;

            case "MONEY":
                return DbType.Currency;

            case "DATE":
                return DbType.Date;

            case "DATETIME":
                return DbType.DateTime;

            case "DATETIME2":
                return DbType.DateTime2;

            case "DATETIMEOFFSET":
                return DbType.DateTimeOffset;

            case "DECIMAL":
                return DbType.Decimal;

            case "FLOAT":
                return DbType.Double;

            case "UNIQUEIDENTIFIER":
                return DbType.Guid;

            case "SMALLINT":
                return DbType.Int16;

            case "INT":
                return DbType.Int32;

            case "BIGINT":
                return DbType.Int64;

            case "REAL":
                return DbType.Single;

            case "ROWVERSION":
                return DbType.Binary;

            case "NVARCHAR":
                return DbType.String;

            case "NCHAR":
                return DbType.StringFixedLength;

            case "TIMESTAMP":
                return DbType.Binary;

            case "TEXT":
                return DbType.AnsiString;

            case "NTEXT":
                return DbType.String;

            case "XML":
                return DbType.Xml;

            // Only bare names match, so "NVARCHAR(50)" or an unlisted name such as "NUMERIC"
            // throws ArgumentOutOfRangeException carrying the input.
            default:
                throw new ArgumentOutOfRangeException(nameof(sqlDbType), sqlDbType, null);
        }
    }

    #endregion

    #region ToEnumTyp

    /// <summary>
    ///     Convert an int to an Enum value.
    /// </summary>
    public static TEnum ToEnumTyp<TEnum>(int enumInt)
    {
        // Boxes the int and unboxes it as TEnum, which succeeds for int and int-backed enums and
        // throws InvalidCastException otherwise; values are not checked against defined members,
        // so 999 returns an unnamed enum value.
        return (TEnum)(object)enumInt;
    }

    /// <summary>
    ///     Convert a string to an Enum value.
    /// </summary>
    public static TEnum ToEnumTyp<TEnum>(string enumString)
    {
        // Checks run in order: null text, text empty after trimming, then a TEnum that is not an
        // enum, each raising its own exception.
        if (enumString == null)
        {
            throw new ArgumentNullException(nameof(enumString));
        }

        enumString = enumString.Trim();

        if (enumString.Length == 0)
        {
            throw new ArgumentException("Must specify valid information for parsing in the string.", nameof(enumString));
        }

        Type enumType = typeof(TEnum);
        if (!enumType.IsEnum)
        {
            throw new ArgumentException("Type provided must be an Enum.", nameof(TEnum));
        }

        // Case is ignored, so " active " matches a member named Active; Enum.Parse also accepts
        // comma-separated member lists and numeric text, and throws ArgumentException for unknown
        // names.
        return (TEnum)Enum.Parse(enumType, enumString, true);
    }

    #endregion

    #region Utilities

    /// <summary>
    ///     To the default type value.
    /// </summary>
    /// <param name="type">The type.</param>
    /// <returns></returns>
    public static object GetDefaultValue(Type type)
    {
        // Gives the boxed default for mapped types, e.g. (short)0 for short and null for int?; any
        // unmapped type also gives null, so typeof(char) yields null rather than '\0'.
        return TypeDefaultValueMapping.GetValueOrDefault(type);
    }

    public static string ToQuotedString(object expression, DbType dbType)
    {
        // Current culture with trimming.
        return ToQuotedString(expression, dbType, false);
    }

    /// <summary>
    /// Uses the same text rules as ToString, then adds single quotes when TypeQuotedRequired says
    /// so, doubling embedded quotes: "O'Neil" with DbType.String gives 'O''Neil', while 42 with
    /// DbType.Int32 gives 42.
    /// </summary>
    public static string ToQuotedString(object expression, DbType dbType, bool useInvariantCulture, bool trim = true)
    {
        // Null and DBNull give empty text rather than a quoted '' or NULL, so they cannot be told
        // apart from an empty value in the output.
        if (expression == null || expression is DBNull)
        {
            return string.Empty;
        }

        IFormatProvider format = CultureInfo.CurrentCulture;

        if (useInvariantCulture)
        {
            format = CultureInfo.InvariantCulture;
        }

        // Booleans return before the quoting check, so they are never quoted whatever DbType is
        // passed.
        if (expression is bool)
        {
            if (!Convert.ToBoolean(expression, format))
            {
                return "0";
            }

            return "1";
        }

        var result = Convert.ToString(expression, format);

        if (trim)
        {
            result = result?.Trim();
        }

        // Empty or whitespace-only text also returns unquoted, even for DbType.String.
        if (string.IsNullOrEmpty(result))
        {
            return string.Empty;
        }

        if (!TypeQuotedRequired(dbType))
        {
            return result;
        }
        // Doubling each ' keeps a quote inside the value from ending the literal.
        return "'" + result.Replace("'", "''") + "'";
    }

    /// <summary>
    /// String, XML, date and Guid DbTypes are quoted; numeric, Boolean, Binary, Time and any other
    /// DbType are not.
    /// </summary>
    private static bool TypeQuotedRequired(DbType dbType)
    {
        switch (dbType)
        {
            case DbType.AnsiString:
            case DbType.Date:
            case DbType.DateTime:
            case DbType.Guid:
            case DbType.String:
            case DbType.AnsiStringFixedLength:
            case DbType.StringFixedLength:
            case DbType.Xml:
            case DbType.DateTime2:
            case DbType.DateTimeOffset:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Target-type table for ToType. Each cast selects the single-argument overload, so decimal,
    /// double and float conversions here always use the current culture and strings are always
    /// trimmed; storing the delegates as object is what forces the dynamic call.
    /// </summary>
    private static readonly Dictionary<Type, object> TypeConversionMapping = new()
    {
        { typeof(bool), (Func<object, bool>)ToBoolean },
        { typeof(byte), (Func<object, byte>)ToByte },
        { typeof(byte[]), (Func<object, byte[]>)ToByteArray },
        { typeof(DateTime), (Func<object, DateTime>)ToDateTime },
        { typeof(DbType), (Func<object, DbType>)ToDbType },
        { typeof(decimal), (Func<object, decimal>)ToDecimal },
        { typeof(double), (Func<object, double>)ToDouble },
        { typeof(Guid), (Func<object, Guid>)ToGuid },
        { typeof(short), (Func<object, short>)ToInt16 },
        { typeof(int), (Func<object, int>)ToInt32 },
        { typeof(long), (Func<object, long>)ToInt64 },
        { typeof(bool?), (Func<object, bool?>)ToNullableBoolean },
        { typeof(byte?), (Func<object, byte?>)ToNullableByte },
        { typeof(DateTime?), (Func<object, DateTime?>)ToNullableDateTime },
        { typeof(decimal?), (Func<object, decimal?>)ToNullableDecimal },
        { typeof(double?), (Func<object, double?>)ToNullableDouble },
        { typeof(Guid?), (Func<object, Guid?>)ToNullableGuid },
        { typeof(short?), (Func<object, short?>)ToNullableInt16 },
        { typeof(int?), (Func<object, int?>)ToNullableInt32 },
        { typeof(long?), (Func<object, long?>)ToNullableInt64 },
        { typeof(float), (Func<object, float>)ToSingle },
        { typeof(float?), (Func<object, float?>)ToNullableSingle },
        { typeof(string), (Func<object, string>)ToString }
    };

    /// <summary>
    /// Backs ToType(DbType) and the plain path of ToType(DbType, bool); DbType.Object has no entry
    /// and VarNumeric maps to object, so both resolve to typeof(object).
    /// </summary>
    private static readonly Dictionary<DbType, Type> DbTypeTypeMapping = new()
    {
        { DbType.AnsiString, typeof(string) },
        { DbType.AnsiStringFixedLength, typeof(string) },
        { DbType.String, typeof(string) },
        { DbType.StringFixedLength, typeof(string) },
        { DbType.Xml, typeof(string) },
        { DbType.Binary, typeof(byte[]) },
        { DbType.Boolean, typeof(bool) },
        { DbType.Byte, typeof(byte) },
        { DbType.Currency, typeof(decimal) },
        { DbType.Decimal, typeof(decimal) },
        { DbType.Date, typeof(DateTime) },
        { DbType.DateTime, typeof(DateTime) },
        { DbType.DateTime2, typeof(DateTime) },
        { DbType.DateTimeOffset, typeof(DateTimeOffset) },
        { DbType.Double, typeof(double) },
        { DbType.Guid, typeof(Guid) },
        { DbType.Int16, typeof(short) },
        { DbType.Int32, typeof(int) },
        { DbType.Int64, typeof(long) },
        { DbType.SByte, typeof(sbyte) },
        { DbType.Single, typeof(float) },
        { DbType.Time, typeof(TimeSpan) },
        { DbType.UInt16, typeof(ushort) },
        { DbType.UInt32, typeof(uint) },
        { DbType.UInt64, typeof(ulong) },
        { DbType.VarNumeric, typeof(object) }
    };

    /// <summary>
    /// Same keys as DbTypeTypeMapping with value types wrapped in Nullable&lt;T&gt;; string, byte[]
    /// and object stay as they are because they already hold null.
    /// </summary>
    private static readonly Dictionary<DbType, Type> DbTypeNullableTypeMapping = new()
    {
        { DbType.AnsiString, typeof(string) },
        { DbType.AnsiStringFixedLength, typeof(string) },
        { DbType.String, typeof(string) },
        { DbType.StringFixedLength, typeof(string) },
        { DbType.Xml, typeof(string) },
        { DbType.Binary, typeof(byte[]) },
        { DbType.Boolean, typeof(bool?) },
        { DbType.Byte, typeof(byte?) },
        { DbType.Currency, typeof(decimal?) },
        { DbType.Decimal, typeof(decimal?) },
        { DbType.Date, typeof(DateTime?) },
        { DbType.DateTime, typeof(DateTime?) },
        { DbType.DateTime2, typeof(DateTime?) },
        { DbType.DateTimeOffset, typeof(DateTimeOffset?) },
        { DbType.Double, typeof(double?) },
        { DbType.Guid, typeof(Guid?) },
        { DbType.Int16, typeof(short?) },
        { DbType.Int32, typeof(int?) },
        { DbType.Int64, typeof(long?) },
        { DbType.SByte, typeof(sbyte?) },
        { DbType.Single, typeof(float?) },
        { DbType.Time, typeof(TimeSpan?) },
        { DbType.UInt16, typeof(ushort?) },
        { DbType.UInt32, typeof(uint?) },
        { DbType.UInt64, typeof(ulong?) },
        { DbType.VarNumeric, typeof(object) }
    };
    /// <summary>
    /// Not an exact inverse of DbTypeTypeMapping: string maps to String and DateTime to DateTime2,
    /// so DbType.AnsiString turned into a type and back becomes DbType.String.
    /// </summary>
    private static readonly Dictionary<Type, DbType> TypeDbTypeMapping = new()
    {
        { typeof(string), DbType.String },
        { typeof(byte[]), DbType.Binary },
        { typeof(bool), DbType.Boolean },
        { typeof(byte), DbType.Byte },
        { typeof(decimal), DbType.Decimal },
        { typeof(DateTime), DbType.DateTime2 },
        { typeof(DateTimeOffset), DbType.DateTimeOffset },
        { typeof(double), DbType.Double },
        { typeof(Guid), DbType.Guid },
        { typeof(short), DbType.Int16 },
        { typeof(int), DbType.Int32 },
        { typeof(long), DbType.Int64 },
        { typeof(sbyte), DbType.SByte },
        { typeof(float), DbType.Single },
        { typeof(TimeSpan), DbType.Time },
        { typeof(ushort), DbType.UInt16 },
        { typeof(uint), DbType.UInt32 },
        { typeof(ulong), DbType.UInt64 },
        { typeof(byte?[]), DbType.Binary },
        { typeof(bool?), DbType.Boolean },
        { typeof(byte?), DbType.Byte },
        { typeof(decimal?), DbType.Decimal },
        { typeof(DateTime?), DbType.DateTime2 },
        { typeof(DateTimeOffset?), DbType.DateTimeOffset },
        { typeof(double?), DbType.Double },
        { typeof(Guid?), DbType.Guid },
        { typeof(short?), DbType.Int16 },
        { typeof(int?), DbType.Int32 },
        { typeof(long?), DbType.Int64 },
        { typeof(sbyte?), DbType.SByte },
        { typeof(float?), DbType.Single },
        { typeof(TimeSpan?), DbType.Time },
        { typeof(ushort?), DbType.UInt16 },
        { typeof(uint?), DbType.UInt32 },
        { typeof(ulong?), DbType.UInt64 }
    };

    /// <summary>
    /// Bare SQL names for ToSqlDbTypeString; all 19 entries map back to the same DbType through
    /// ToDbType(string).
    /// </summary>
    private static readonly Dictionary<DbType, string> DbTypeSqlTypeMapping = new()
    {
        { DbType.AnsiString, "VARCHAR" },
        { DbType.AnsiStringFixedLength, "CHAR" },
        { DbType.Binary, "BLOB" },
        { DbType.Boolean, "BIT" },
        { DbType.Currency, "MONEY" },
        { DbType.Date, "DATE" },
        { DbType.DateTime, "DATETIME" },
        { DbType.DateTime2, "DATETIME2" },
        { DbType.DateTimeOffset, "DATETIMEOFFSET" },
        { DbType.Decimal, "DECIMAL" },
        { DbType.Double, "FLOAT" },
        { DbType.Guid, "UNIQUEIDENTIFIER" },
        { DbType.Int16, "SMALLINT" },
        { DbType.Int32, "INT" },
        { DbType.Int64, "BIGINT" },
        { DbType.Single, "REAL" },
        { DbType.String, "NVARCHAR" },
        { DbType.StringFixedLength, "NCHAR" },
        { DbType.Xml, "XML" }
    };

    /// <summary>
    /// Same keys as DbTypeSqlTypeMapping; only types that take arguments carry {0} or {1} slots,
    /// and string.Format ignores extra arguments on fixed types such as INT.
    /// </summary>
    private static readonly Dictionary<DbType, string> DbTypeSqlTypeCreate = new()
    {
        { DbType.AnsiString, "VARCHAR({0})" },
        { DbType.AnsiStringFixedLength, "CHAR({0})" },
        { DbType.Binary, "BLOB" },
        { DbType.Boolean, "BIT" },
        { DbType.Currency, "MONEY" },
        { DbType.Date, "DATE" },
        { DbType.DateTime, "DATETIME" },
        { DbType.DateTime2, "DATETIME2" },
        { DbType.DateTimeOffset, "DATETIMEOFFSET({0})" },
        { DbType.Decimal, "DECIMAL({0}, {1})" },
        { DbType.Double, "FLOAT({0})" },
        { DbType.Guid, "UNIQUEIDENTIFIER" },
        { DbType.Int16, "SMALLINT" },
        { DbType.Int32, "INT" },
        { DbType.Int64, "BIGINT" },
        { DbType.Single, "REAL" },
        { DbType.String, "NVARCHAR({0})" },
        { DbType.StringFixedLength, "NCHAR({0})" },
        { DbType.Xml, "XML" }
    };

    /// <summary>
    /// Values are boxed with their exact type, so short gives a boxed short rather than a boxed
    /// int; reference types and every nullable type map to null.
    /// </summary>
    private static readonly Dictionary<Type, object> TypeDefaultValueMapping = new()
    {
        { typeof(string), null },
        { typeof(byte[]), null },
        { typeof(bool), false },
        { typeof(byte), (byte)0 },
        { typeof(decimal), decimal.Zero },
        { typeof(DateTime), default(DateTime) },
        { typeof(DateTimeOffset), default(DateTimeOffset) },
        { typeof(double), 0.0 },
        { typeof(Guid), default(Guid) },
        { typeof(short), (short)0 },
        { typeof(int), 0 },
        { typeof(long), 0L },
        { typeof(sbyte), (sbyte)0 },
        { typeof(float), 0.0f },
        { typeof(TimeSpan), default(TimeSpan) },
        { typeof(ushort), (ushort)0 },
        { typeof(uint), 0u },
        { typeof(ulong), 0ul },
        { typeof(byte?[]), null },
        { typeof(bool?), null },
        { typeof(byte?), null },
        { typeof(decimal?), null },
        { typeof(DateTime?), null },
        { typeof(DateTimeOffset?), null },
        { typeof(double?), null },
        { typeof(Guid?), null },
        { typeof(short?), null },
        { typeof(int?), null },
        { typeof(long?), null },
        { typeof(sbyte?), null },
        { typeof(float?), null },
        { typeof(TimeSpan?), null },
        { typeof(ushort?), null },
        { typeof(uint?), null },
        { typeof(ulong?), null }
    };

    #endregion
}
