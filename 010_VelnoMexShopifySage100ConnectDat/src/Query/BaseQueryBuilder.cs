/*
 * Base of the model builders. The SQL text is appended to QueryBuilder and the values go into the
 * Dapper Parameters. Table and column names come from the model type: the [Table] attribute or
 * the class name, and each public instance property that carries no [ColumnIgnore], named by its
 * [Column] attribute or by itself.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Reflection;
using System.Text;
using Dapper;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Attributes;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Query;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.View;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Model.Query;

namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;

public abstract class BaseQueryBuilder(string beginEscapeChar, string endEscapeChar) : IQueryBuilder
{
    public StringBuilder QueryBuilder { get; } = new();
    public DynamicParameters Parameters { get; } = new();

    public virtual string GetQueryCommand() => QueryBuilder.ToString();

    public virtual object GetQueryParameter() => Parameters;

    public override string ToString() => GetQueryCommand();

    /// <summary>Adds a parameter and returns its placeholder, e.g. "@name".</summary>
    public string AddParameter(string name, object? value)
    {
        Parameters.Add(name, value);

        return $"@{name}";
    }

    protected string EscapeString(string value) => $"{beginEscapeChar}{value}{endEscapeChar}";

    protected static string GetTableName(Type type) => type.GetCustomAttribute<TableAttribute>()?.Name ?? type.Name;

    protected string GetTableNameEscaped(Type type) => EscapeString(GetTableName(type));

    protected static IEnumerable<PropertyColumn> GetModelProperties(Type type) => type
        .GetProperties(BindingFlags.Public | BindingFlags.Instance)
        .Where(p => p.CanRead && p.GetCustomAttribute<ColumnIgnoreAttribute>() is null)
        .Select(p => new PropertyColumn(p, p.GetCustomAttribute<ColumnAttribute>()?.Name ?? p.Name));

    protected static PropertyColumn? GetModelProperty(Type type, string propertyName) =>
        GetModelProperties(type).FirstOrDefault(p => p.Property.Name == propertyName);

    protected string GetColumnNamesConcatenated(Type type) =>
        string.Join(", ", GetModelProperties(type).Select(p => EscapeString(p.ColumnName)));

    protected static IEnumerable<PropertyValue> GetPropertyValues(object model) => GetModelProperties(model.GetType())
        .Select(p => new PropertyValue(p.Property.Name, p.Property.GetValue(model)))
        .ToList();

    /// <summary>
    /// Writes an INSERT of every mapped column, each value taken from the parameter named like its
    /// property, so Dapper runs it once for each model of a list.
    /// </summary>
    protected void AppendInsertOfAllColumns(string tableNameEscaped, Type type)
    {
        var placeholders = GetModelProperties(type).Select(p => $"@{p.Property.Name}");

        QueryBuilder
            .AppendLine($"INSERT INTO {tableNameEscaped} ({GetColumnNamesConcatenated(type)})")
            .AppendLine($"VALUES ({string.Join(", ", placeholders)})");
    }
}

/// <summary>
/// Builder bound to one model type, whose table is resolved through the view override registry.
/// </summary>
public abstract class BaseQueryBuilder<TModel>(
    string beginEscapeChar,
    string endEscapeChar,
    IViewOverrideRegistry? viewOverrideRegistry = null) : BaseQueryBuilder(beginEscapeChar, endEscapeChar)
{
    /// <summary>The table or view name, unescaped.</summary>
    public string TableName { get; } =
        viewOverrideRegistry?.ResolveEffectiveViewName(GetTableName(typeof(TModel))) ?? GetTableName(typeof(TModel));
}
