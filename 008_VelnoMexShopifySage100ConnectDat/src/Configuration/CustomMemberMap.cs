using System;
using System.Reflection;
using Dapper;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Configuration;

/// <summary>
/// A simple custom implementation of the <see cref="SqlMapper.IMemberMap"/> interface
/// to support property mapping based on attributes (e.g. [Column("ID")]).
/// </summary>
internal class CustomMemberMap : SqlMapper.IMemberMap
{
    public CustomMemberMap(PropertyInfo property, string columnName)
    {
        MemberType = property.PropertyType;
        ColumnName = columnName;
        Property = property;
    }

    /// <inheritdoc/>
    public Type MemberType { get; }

    /// <inheritdoc/>
    public PropertyInfo Property { get; }

    /// <inheritdoc/>
    public string ColumnName { get; }

    /// <inheritdoc/>
    public FieldInfo? Field => null;

    /// <inheritdoc/>
    public ParameterInfo? Parameter => null;
}
