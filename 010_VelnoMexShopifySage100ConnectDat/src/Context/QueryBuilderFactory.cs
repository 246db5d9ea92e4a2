/*
 * Creates a new query builder on each call. The select and SQL builders receive the shared view
 * override registry, so their table names can resolve to overriding views. The delete and bulk
 * insert builders receive only escape characters, so their table name comes from the model's
 * [Table] attribute or class name. The insert builder also receives only escape characters.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.View;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;

namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Context;

/// <summary>
/// Creates the query builders; the select and SQL builders resolve view names through the registry.
/// </summary>
public class QueryBuilderFactory(IViewOverrideRegistry viewOverrideRegistry) : IQueryBuilderFactory
{
    public SelectQueryBuilder<TModel> GetSelectBuilder<TModel>(string beginEscapeChar = "[", string endEscapeChar = "]") =>
        new(beginEscapeChar, endEscapeChar, viewOverrideRegistry);

    public SqlQueryBuilder GetSqlBuilder() => new(viewOverrideRegistry);

    public SqlQueryBuilder<TModel> GetSqlBuilder<TModel>() where TModel : class => new(viewOverrideRegistry);

    public SqlQueryBuilder<TModel> GetSqlBuilder<TModel>(TModel model) where TModel : class => new(model, viewOverrideRegistry);

    public InsertQueryBuilder<TModel> GetInsertBuilder<TModel>(string beginEscapeChar = "[", string endEscapeChar = "]") where TModel : class =>
        new(beginEscapeChar, endEscapeChar);

    public DeleteQueryBuilder<TModel> GetDeleteBuilder<TModel>(string beginEscapeChar = "[", string endEscapeChar = "]") where TModel : class =>
        new(beginEscapeChar, endEscapeChar);

    /// <summary>
    /// The bulk builder writes this table name into the SQL exactly as passed, without escaping or
    /// view resolution.
    /// </summary>
    public BulkSqlQueryBuilder<TModel> GetBulkBuilder<TModel>(string tableName, List<TModel> models) where TModel : class =>
        new(tableName, models);

    public BulkInsertQueryBuilder<TModel> GetBulkInsertBuilder<TModel>(TModel[] models, string beginEscapeChar = "[", string endEscapeChar = "]") where TModel : class =>
        new(models, beginEscapeChar, endEscapeChar);
}
