/*
 * Holds one column value bound to a table and a column id, with a settable DbType and an optional
 * size. Callers can get the bare or fully qualified column, the formatted value or a
 * column-with-value pair, each formatted as unicode by default. The column and table names can be
 * changed afterwards.
 */
using System.Data;

namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;

public interface IDatabaseColumn : ICloneable
{
    public string Table { get; }
    int ColumnId { get; }
    string Name { get; }
    string Value { get; }
    string ValueInvariant { get; }

    DbType DbType { get; set; }
    int? Size { get; set; }
    bool IsDefault { get; set; }
    string GetFullyQualifiedColumn();
    string GetColumn();
    string GetTable();
    string GetColumnWithValue(bool unicode = true);
    string GetFormattedValue(bool unicode = true);
    void SetColumnName(string columnName);
    void SetTableName(string tableName);
}
