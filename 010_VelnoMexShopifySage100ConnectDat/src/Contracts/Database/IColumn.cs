/*
 * Describes the schema of one column: a System.Data.DbType, length, precision, scale, and key and
 * nullability flags. It also carries invariant names, which TableDefinitionManager compares with
 * lowercased input. GetSqlCreateExpression renders the definition, optionally without the name.
 */
using System.Data;

namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;

public interface IColumn : IEquatable<IColumn>
{
    string Table { get; }
    string TableInvariant { get; }
    string Name { get; }
    string NameInvariant { get; }
    DbType Type { get; }
    short MaxLength { get; }
    byte Precision { get; }
    byte Scale { get; }
    bool IsPrimaryKey { get; }
    bool IsNullable { get; }
    bool IsText { get; }
    string Default { get; }
    string ColumnType { get; init; }
    string UserColumnType { get; init; }
    string GetSqlCreateExpression(bool includeName = true);
}
