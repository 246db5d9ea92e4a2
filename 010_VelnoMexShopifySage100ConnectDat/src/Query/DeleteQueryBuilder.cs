/*
 * Builds a DELETE statement for a model's table. No view override registry is passed, so the name
 * comes from the [Table] attribute or the class name. Call Delete first, then Where once for each
 * condition.
 */
using System.Linq.Expressions;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;

namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;

public class DeleteQueryBuilder<TModel>(string beginEscapeChar, string endEscapeChar)
    : BaseQueryBuilder<TModel>(beginEscapeChar, endEscapeChar)
    where TModel : class
{
    /// <summary>
    /// Set by the first Where, so later conditions are joined with AND instead of a second WHERE.
    /// </summary>
    private bool _whereIsSet;

    public DeleteQueryBuilder<TModel> Delete()
    {
        QueryBuilder.AppendLine($"DELETE FROM {EscapeString(TableName)}");

        return this;
    }

    public DeleteQueryBuilder<TModel> Where(Expression<Func<TModel, object>> constraint, string compareOperator, object value)
    {
        var propertyInfo = constraint.GetPropertyInfo() ?? throw new InvalidOperationException("Unable to get property info");
        var columnName = GetModelProperty(typeof(TModel), propertyInfo.Name)!.ColumnName;
        var paramId = AddParameter($"p{columnName}", value);

        QueryBuilder.AppendLine($"{(_whereIsSet ? "AND" : "WHERE")} {EscapeString(columnName)} {compareOperator} {paramId}");
        _whereIsSet = true;

        return this;
    }
}
