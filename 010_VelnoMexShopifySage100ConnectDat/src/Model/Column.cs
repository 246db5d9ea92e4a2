/*
 * Describes one table column, including its database type, size, key and null settings and its
 * default. It can render itself as a column definition for a CREATE TABLE statement. Two columns
 * count as equal when their table and column names match, regardless of case.
 */
using System.Data;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Helpers;
using System.ComponentModel.DataAnnotations;

namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Model;

/// <summary>
/// Table column.
/// </summary>
public class Column : IColumn, IEquatable<IColumn>
{
  /// <summary>
  /// Gets the table.
  /// </summary>
  public string Table { get; private set; }

  /// <summary>
  /// Gets the table invariant.
  /// </summary>
  public string TableInvariant { get; private set; }

  /// <summary>
  /// Gets the name.
  /// </summary>
  public string Name { get; private set; }

  /// <summary>
  /// Gets the name invariant.
  /// </summary>
  public string NameInvariant { get; private set; }

  /// <summary>
  /// Gets the type.
  /// </summary>
  public DbType Type { get; private set; }

  /// <summary>
  /// MsSql column type (examples: varchar(50), int, etc)
  /// </summary> 
  [StringLength(50, MinimumLength = 0)]
  public string ColumnType { get; init; }

  /// <summary>
  /// Custom column type (examples: Part #, Record ID, etc)
  /// </summary> 
  [StringLength(50, MinimumLength = 0)]
  public string UserColumnType { get; init; }

  /// <summary>
  /// Gets the max length.
  /// </summary>
  public short MaxLength { get; private set; }

  /// <summary>
  /// Gets the precision.
  /// </summary>
  public byte Precision { get; private set; }

  /// <summary>
  /// Gets the scale.
  /// </summary>
  public byte Scale { get; private set; }

  /// <summary>
  /// True if this is a primary key column.
  /// </summary>
  public bool IsPrimaryKey { get; private set; }

  /// <summary>
  /// True if this column is nullable.
  /// </summary>
  public bool IsNullable { get; private set; }

  /// <summary>
  /// True if this column is a text (ntext, text, varchar(max), or nvarchar(max)).
  /// </summary>
  public bool IsText { get; private set; }

  /// <summary>
  /// Gets the default.
  /// </summary>
  public string Default { get; private set; }

  /// <summary>
  /// Gets the SQL create expression.
  /// </summary>
  /// <param name="includeName">If true, include the name in the SQL as well.</param>
  public string GetSqlCreateExpression(bool includeName = true)
  {
    // The helper returns a type template that may be null, in which case this becomes an empty
    // string. Placeholders in the template are filled below according to the DbType.
    var typeString = ConversionHelper.ToSqlDbTypeCreateString(Type) ?? string.Empty;

    switch (Type)
    {
      case DbType.StringFixedLength:
      case DbType.AnsiStringFixedLength:
      case DbType.String:
      case DbType.AnsiString:
        // The collation is appended to the template before formatting, so for String with
        // MaxLength 50 the result ends in "COLLATE DATABASE_DEFAULT", and a MaxLength of 0 or less
        // passes "MAX" instead of a number.
        typeString = string.Format(typeString + " COLLATE DATABASE_DEFAULT", MaxLength <= 0 ? "MAX" : MaxLength.ToString());
        break;
      case DbType.Decimal:
      case DbType.Double:
      case DbType.DateTimeOffset:
        // The template receives Precision as argument 0 and Scale as argument 1, e.g. Precision 18
        // and Scale 4 for a Decimal.
        typeString = string.Format(typeString, Precision, Scale);
        break;
    }

    // A primary key column is always written NOT NULL, even when IsNullable is true.
    typeString = typeString switch
    {
      _ when IsPrimaryKey || !IsNullable => $"{typeString} NOT NULL",
      _ => typeString,
    };

    if (!string.IsNullOrWhiteSpace(Default))
    {
      // The default is inserted as raw SQL inside parentheses, e.g. Default "0" gives "DEFAULT
      // (0)".
      typeString = $"{typeString} DEFAULT ({Default})";
    }

    return includeName ? $"[{Name}] {typeString}" : typeString;
  }

  /// <summary>
  /// Creates a new instance of the Column class.
  /// </summary>
  /// <param name="table">The table.</param>
  /// <param name="name">The name.</param>
  /// <param name="type">The type.</param>
  /// <param name="columnType">The SQL column type.</param>
  /// <param name="userColumnType">The custom column type.</param>
  /// <param name="maxLength">The max length.</param>
  /// <param name="precision">The precision.</param>
  /// <param name="scale">The scale.</param>
  /// <param name="isPrimaryKey">True if this is a primary key column.</param>
  /// <param name="isNullable">True if this column is nullable.</param>
  /// <param name="default">The default value.</param>
  public Column(string table, string name, DbType type, string columnType, string userColumnType, short maxLength, byte precision, byte scale, bool isPrimaryKey, bool isNullable, string @default = null)
  {
    Table = table;
    // These lowercase copies are what Equals compares, and a null table or name throws here.
    TableInvariant = table.ToLowerInvariant();
    UserColumnType = userColumnType;

    Name = name;
    NameInvariant = name.ToLowerInvariant();

    Type = type;
    ColumnType = columnType;
    MaxLength = maxLength;
    Precision = precision;
    Scale = scale;

    IsPrimaryKey = isPrimaryKey;
    IsNullable = isNullable;
    Default = @default;
    // Only String or AnsiString with MaxLength exactly 0 counts as text. Fixed-length types and
    // negative lengths do not, although GetSqlCreateExpression writes MAX for any length of 0 or
    // less.
    IsText = Type switch
    {
      DbType.String or DbType.AnsiString when MaxLength == 0 => true,
      _ => false,
    };
  }

  /// <summary>
  /// Indicates whether the current object is equal to another object of the same type.
  /// </summary>
  /// <param name="other">An object to compare with this object.</param>
  /// <returns>True if the current object is equal to the <paramref name="other"/> parameter; Otherwise returns False.</returns>
  public bool Equals(IColumn other)
  {
    if (other == null)
    {
      return false;
    }

    // This is a reference comparison, so the same instance matches without comparing names.
    if (this == other)
    {
      return true;
    }

    // Only table and column names matter here, so two columns that differ in type, length or
    // nullability are still equal.
    return TableInvariant == other.TableInvariant && NameInvariant == other.NameInvariant;
  }

  /// <inheritdoc/>
  public override bool Equals(object obj) => Equals(obj as IColumn);

  /// <inheritdoc/>
  public override int GetHashCode() => HashCode.Combine(TableInvariant, NameInvariant);

  /// <summary>
  /// Returns the fully qualified type name of this instance.
  /// </summary>
  /// <returns>Table.Column string.</returns>
  public override string ToString() => $"[{Table}].[{Name}]";
}
