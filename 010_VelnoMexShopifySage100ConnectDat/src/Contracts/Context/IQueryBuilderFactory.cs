/*
 * Factory contract that produces query builders for select, raw SQL, insert, delete, bulk and bulk
 * insert statements, each typed to a model. The select, insert, delete and bulk insert builders
 * take identifier escape delimiters that default to square brackets. Every generic method except
 * GetSelectBuilder constrains the model to a reference type.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;

namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;

public interface IQueryBuilderFactory
{
    SelectQueryBuilder<TModel> GetSelectBuilder<TModel>(
        string beginEscapeChar = "[",
        string endEscapeChar = "]"
    );

    SqlQueryBuilder GetSqlBuilder();
    SqlQueryBuilder<TModel> GetSqlBuilder<TModel>() where TModel : class;
    SqlQueryBuilder<TModel> GetSqlBuilder<TModel>(TModel model) where TModel : class;

    InsertQueryBuilder<TModel> GetInsertBuilder<TModel>(
        string beginEscapeChar = "[",
        string endEscapeChar = "]"
    ) where TModel : class;

    DeleteQueryBuilder<TModel> GetDeleteBuilder<TModel>(
        string beginEscapeChar = "[",
        string endEscapeChar = "]"
    ) where TModel : class;

    /// <summary>
    /// The two bulk builders differ in their input: this one takes an explicit table name and a
    /// list, while GetBulkInsertBuilder takes an array plus delimiters.
    /// </summary>
    BulkSqlQueryBuilder<TModel> GetBulkBuilder<TModel>(
        string tableName,
        List<TModel> models
    ) where TModel : class;
    
    BulkInsertQueryBuilder<TModel> GetBulkInsertBuilder<TModel>(
        TModel[] models,
        string beginEscapeChar = "[",
        string endEscapeChar = "]"
    ) where TModel : class;
}
