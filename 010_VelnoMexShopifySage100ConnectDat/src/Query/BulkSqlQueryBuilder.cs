using System.Linq.Expressions;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;

namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;

/// <summary>
/// One statement for a list of models: Dapper runs it once for each model, taking the values of
/// the parameters named like the model's properties, and returns the sum of the affected rows.
/// </summary>
public class BulkSqlQueryBuilder<TModel>(string tableName, List<TModel> models)
    : BaseQueryBuilder("[", "]")
    where TModel : class
{
    private bool _updateSetIsSet;

    public BulkSqlQueryBuilder<TModel> Insert()
    {
        AppendInsertOfAllColumns(tableName, typeof(TModel));

        return this;
    }

    public BulkSqlQueryBuilder<TModel> Update()
    {
        QueryBuilder.AppendLine($"UPDATE {tableName}");

        return this;
    }

    public BulkSqlQueryBuilder<TModel> SetUpdateValues<TProperty>(Expression<Func<TModel, TProperty>> propertyAccessor)
    {
        QueryBuilder.AppendLine($"{(_updateSetIsSet ? "," : "SET")} {GetColumnAssignment(propertyAccessor)}");
        _updateSetIsSet = true;

        return this;
    }

    public BulkSqlQueryBuilder<TModel> WhereList<TProperty>(Expression<Func<TModel, TProperty>> propertyAccessor)
    {
        QueryBuilder.AppendLine($"WHERE {GetColumnAssignment(propertyAccessor)}");

        return this;
    }

    public override object GetQueryParameter() => models;

    private string GetColumnAssignment<TProperty>(Expression<Func<TModel, TProperty>> propertyAccessor)
    {
        var propertyInfo = propertyAccessor.GetPropertyInfo() ?? throw new InvalidOperationException("Unable to get property info");

        return $"{EscapeString(GetModelProperty(typeof(TModel), propertyInfo.Name)!.ColumnName)} = @{propertyInfo.Name}";
    }
}
