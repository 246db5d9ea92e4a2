using System;
using System.Reflection;
using Dapper;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Configuration;

/// <summary>
/// A simple custom implementation of the <see cref="SqlMapper.IMemberMap"/> interface
/// to support constructor parameter mapping based on attributes (e.g. [Column("ID")]).
/// </summary>
internal class CustomConstructorMemberMap : SqlMapper.IMemberMap
{
    public CustomConstructorMemberMap(ParameterInfo parameter, PropertyInfo property)
    {
        MemberType = property.PropertyType;
        Parameter = parameter;
        Property = property;
    }

    /// <inheritdoc/>
    public ParameterInfo Parameter { get; }

    /// <inheritdoc/>
    public Type MemberType { get; }

    /// <inheritdoc/>
    public PropertyInfo Property { get; }

    /// <inheritdoc/>
    public string ColumnName => Parameter.Name!;

    /// <inheritdoc/>
    public FieldInfo? Field => null;
}
