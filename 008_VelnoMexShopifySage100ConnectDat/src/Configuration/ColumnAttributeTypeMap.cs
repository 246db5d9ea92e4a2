using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Reflection;
using Dapper;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Configuration;

/// <summary>
/// A custom Implementation of the Dapper type map interface, that provides additional support for defining a column name using the <see cref="ColumnAttribute"/> attribute.
/// </summary>
internal class ColumnAttributeTypeMap : SqlMapper.ITypeMap
{
    private readonly Type _type;
    private readonly DefaultTypeMap _defaultTypeMap;

    /// <summary>
    /// Creates a new instance of the <see cref="ColumnAttributeTypeMap"/> class.
    /// </summary>
    /// <param name="type">The type of the model the type map is used for.</param>
    public ColumnAttributeTypeMap(Type type)
    {
        _defaultTypeMap = new DefaultTypeMap(type);
        _type = type;
    }

    /// <inheritdoc/>
    public ConstructorInfo? FindConstructor(string[] names, Type[] types)
    {
        return _defaultTypeMap.FindConstructor(names, types);
    }

    /// <inheritdoc/>
    public ConstructorInfo? FindExplicitConstructor()
    {
        return _defaultTypeMap.FindExplicitConstructor();
    }

    /// <inheritdoc/>
    public SqlMapper.IMemberMap GetConstructorParameter(ConstructorInfo constructor, string columnName)
    {
        var properties = _type.GetProperties();

        foreach (var prop in properties)
        {
            var columnAttribute = prop.GetCustomAttribute<ColumnAttribute>();
            if (columnAttribute != null && string.Equals(columnAttribute.Name, columnName, StringComparison.OrdinalIgnoreCase))
            {
                var param = constructor.GetParameters()
                    .FirstOrDefault(p => string.Equals(p.Name, prop.Name, StringComparison.OrdinalIgnoreCase));
                if (param != null)
                {
                    return new CustomConstructorMemberMap(param, prop);
                }
            }
        }

        return _defaultTypeMap.GetConstructorParameter(constructor, columnName);
    }

    /// <inheritdoc/>
    public SqlMapper.IMemberMap? GetMember(string columnName)
    {
        var properties = _type.GetProperties(BindingFlags.Public | BindingFlags.Instance);

        foreach (var prop in properties)
        {
            var columnAttribute = prop.GetCustomAttribute<ColumnAttribute>();
            if (columnAttribute != null && string.Equals(columnAttribute.Name, columnName, StringComparison.OrdinalIgnoreCase))
            {
                return new CustomMemberMap(prop, columnName);
            }

            if (string.Equals(prop.Name, columnName, StringComparison.OrdinalIgnoreCase))
            {
                return new CustomMemberMap(prop, columnName);
            }
        }

        return null;
    }
}
