/*
 * Parses "table.column=value" text into table, column and value parts and renders them as escaped
 * SQL fragments such as a qualified column or a column=quoted-value pair. The Name setter
 * lower-cases the name and looks up ColumnId from ColumnManager.Instance, so both constructors and
 * SetColumnName keep ColumnId in step with Name. The Value setter likewise keeps a lower-cased
 * ValueInvariant. Equality uses ColumnId plus ValueInvariant, so differences in the case of the
 * name or value do not matter.
 */
using System.Globalization;
using System.Data;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Helpers;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;

public class DatabaseColumn : IDatabaseColumn, ICloneable
{
    /// <summary>
    /// Used with a count of 2, so only the first '=' splits: "a=b=c" gives column "a" and value
    /// "b=c".
    /// </summary>
    private static readonly char[] Split = ['='];
    /// <summary>
    /// Strips every leading and trailing quote and space from the value, so " 'abc' " becomes abc.
    /// </summary>
    private static readonly char[] Trim = ['\'', ' '];
    private static readonly char[] SplitTableColumn = ['.'];
    private static readonly char[] TrimBrackets = ['[', ']'];
    private DbType _dbType;

    public DatabaseColumn(string value)
    {
        string columnName;
        var valueParts = value.Split(Split, 2);
        if (valueParts.Length == 2)
        {
            columnName = valueParts[0].Trim();
            Value = valueParts[1].Trim(Trim);
        }
        else
        {
            // Without an '=' the Value setter never runs, so Value and ValueInvariant stay null.
            columnName = value;
        }

        // Only the first '.' splits, so "orders.id" gives Table orders and Name id, while
        // "orders.t.id" gives Name "t.id".
        var columnParts = columnName.Split(SplitTableColumn, 2);
        if (columnParts.Length == 2)
        {
            Table = columnParts[0];
            Name = columnParts[1];
        }
        else
        {
            Name = columnName;
            // An empty string rather than null, because the Table setter calls Trim on its value
            // and would throw on null.
            Table = "";
        }
    }

    /// <summary>
    /// Stores the key and value verbatim: the value keeps its quotes and the key is not split on
    /// '.', though the Name setter still strips brackets and lower-cases it.
    /// </summary>
    public DatabaseColumn(string key, string value)
    {
        Name = key;
        Value = value;
        Table = "";
    }

    /// <summary>
    /// Gets the column id.
    /// </summary>
    public int ColumnId { get; private set; }

    /// <summary>
    /// Value of table without brackets
    /// </summary>
    public string? Table
    {
        get;
        // Removes all leading and trailing brackets, so "[Orders]" is stored as Orders.
        private set => field = value!.Trim(TrimBrackets);
    }

    /// <summary>
    /// Value of name without brackets and lower case
    /// </summary>
    public string? Name
    {
        get;
        private set
        {
            // "[MyColumn]" is stored as mycolumn, and the id lookup below always uses this
            // normalized form.
            field = value!.Trim(TrimBrackets).ToLower(CultureInfo.InvariantCulture);
            ColumnId = ColumnManager.Instance.GetId(field);
        }
    }

    /// <summary>
    /// Gets and sets the value
    /// </summary>
    public string? Value
    {
        get;
        private set
        {
            field = value;
            // ValueInvariant becomes null whenever Value is null.
            ValueInvariant = field?.ToLowerInvariant();
        }
    }

    public string? ValueInvariant { get; private set; }

    /// <summary>
    /// Gets or sets the DbType
    /// </summary>
    public DbType DbType
    {
        get => _dbType;
        set => _dbType = value;
    }

    /// <summary>
    /// Gets or sets the size of the column
    /// </summary>
    public int? Size { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the column is the default.
    /// </summary>
    public bool IsDefault { get; set; }

    /// <summary>
    /// Gets full qualified column. Alias column name with table.
    /// </summary>
    /// <returns>Returns full qualified column name</returns>
    public string GetFullyQualifiedColumn()
    {
        // With no table this is just the escaped column; otherwise the escaped table, a dot, and
        // the escaped column.
        return string.IsNullOrEmpty(Table) ? GetColumn() : $"{GetTable()}." + GetColumn();
    }

    /// <summary>
    /// Gets column name with brackets (e.g. [mycolumn])
    /// </summary>
    /// <returns>Returns column name with brackets</returns>
    public string GetColumn()
    {
        return DatabaseHelper.EscapeColumnName(Name);
    }

    /// <summary>
    /// Gets table name with brackets (e.g. [mytable])
    /// </summary>
    /// <returns>Returns table name with brackets</returns>
    public string GetTable()
    {
        // Returns an empty string rather than escaping an empty name.
        return string.IsNullOrEmpty(Table)
            ? ""
            : DatabaseHelper.EscapeColumnName(Table);
    }

    /// <summary>
    /// Gets column name with value.
    /// Example return value: [mycolumn]='my value with '' escaped quote'
    /// </summary>
    /// <param name="unicode">Indicates if a unicode string N'' or non unicode '' should be returned</param>
    /// <returns>Returns column name with value</returns>
    public string GetColumnWithValue(bool unicode = true)
    {
        return $"{GetColumn()}={GetFormattedValue(unicode)}";
    }

    /// <summary>
    /// Gets the formatted value.
    /// Example retur value: 'my value with '' escaped quote'.
    /// </summary>
    /// <param name="unicode">Indicates if a unicode string N'' or non unicode '' should be returned</param>
    /// <returns>Returns a sql string with the value from the column</returns>
    public string GetFormattedValue(bool unicode = true)
    {
        return StaticSqlHelper.ToSqlString(Value, allowEmptyString: true, unicode);
    }

    /// <summary>
    /// Sets the column name.
    /// The given column name will be stored without brackets ([]) and in lower case.
    /// </summary>
    /// <param name="columnName">The column name</param>
    public void SetColumnName(string columnName)
    {
        Name = columnName;
    }

    /// <summary>
    /// Sets the table name.
    /// The given table name will be stored without brackets ([]).
    /// </summary>
    /// <param name="tableName">The table name</param>
    public void SetTableName(string tableName)
    {
        Table = tableName;
    }

    public object Clone()
    {
        // A shallow copy, but every field is a string or a value type, so public setters on the
        // copy leave the original unchanged.
        return MemberwiseClone();
    }

    private bool Equals(IDatabaseColumn other)
    {
        // Table is not compared, so columns from different tables with the same name and value are
        // equal; the value comparison is ordinal.
        return ColumnId == other.ColumnId && string.Equals(ValueInvariant, other.ValueInvariant);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            var hashCode = ColumnId;
            // Combines the fields by multiplying with 397 and XOR-ing; unchecked lets the
            // multiplication wrap on overflow instead of throwing.
            hashCode = hashCode * 397 ^ (ValueInvariant != null ? ValueInvariant.GetHashCode() : 0);
            return hashCode;
        }
    }

    public override bool Equals(object? obj)
    {
        if (obj == null)
        {
            return false;
        }

        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        // Requires the exact runtime type, so a subclass instance never equals a DatabaseColumn.
        if (obj.GetType() != GetType())
        {
            return false;
        }

        return Equals((IDatabaseColumn)obj);
    }

    public override string ToString()
    {
        // Uses the default unicode formatting of GetFormattedValue.
        return string.Format("{0}={1}", GetFullyQualifiedColumn(), GetFormattedValue());
    }
}
