/*
 * Loads rows for one shop by ERP primary key, filtering on both the key columns and ShopId. The
 * view-based methods select every column from a view named by the caller, while the model methods
 * let the select builder take the table and columns from the entity type, quoting identifiers with
 * square brackets. Single-row methods return the first match, GetModelsAsync returns all matches,
 * and a non-generic overload serves callers that only know the model type at runtime.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Erp;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context;

public class ViewDataContext(
    IDatabaseContext databaseContext, 
    IPrimaryKeyManager primaryKeyManager,
    IQueryBuilderFactory queryBuilderFactory) : 
    DataContext(databaseContext, primaryKeyManager, queryBuilderFactory),
    IViewDataContext
{ 
    public async Task<TModel?> GetDataAsync<TModel>(
        short shopId,
        string viewName,
        ErpPrimaryKey erpPrimaryKey) where TModel : class
    {
        var builder = QueryBuilderFactory.GetSqlBuilder<TModel>();
        builder.Select("*")
               .From(viewName, false)
               .WhereParameter(erpPrimaryKey)
               .WhereParameter("ShopId", "=", "ShopId", shopId);

        // Only the first matching row is returned, so if the key and shop match several rows of
        // the view, the rest are dropped.
        return await GetFirstResultAsync<TModel>(builder);
    }

    public async Task<TModel?> GetModelAsync<TModel>(short shopId, ErpPrimaryKey erpPrimaryKey)
        where TModel : class, IErpEntity
    {
        var builder = QueryBuilderFactory.GetSelectBuilder<TModel>("[", "]");
        builder.Select(true)
            .WhereParameter(erpPrimaryKey)
            .Where(x=>x.ShopId, "=", shopId);

        return await GetFirstResultAsync<TModel>(builder);
    }

    public async Task<TModel[]> GetModelsAsync<TModel>(short shopId, ErpPrimaryKey erpPrimaryKey)
        where TModel : class, IErpEntity
    {
        var builder = QueryBuilderFactory.GetSelectBuilder<TModel>("[", "]");
        builder.Select(true)
            .WhereParameter(erpPrimaryKey)
            .Where(x=>x.ShopId, "=", shopId);

        // A null result becomes an empty array, so callers can enumerate without a null check.
        return await GetResultsAsync<TModel>(builder) ?? [];
    }

    public async Task<object?> GetDataAsync(
        short shopId,
        Type modelType,
        string viewName,
        ErpPrimaryKey erpPrimaryKey)
    {
        var builder = QueryBuilderFactory.GetSqlBuilder();
        builder.Select("*")
               .From(viewName, false)
               .WhereParameter(erpPrimaryKey)
               .WhereParameter("ShopId", "=", "ShopId", shopId);
        // The cast requires the returned task to be a Task<object?> at runtime; any other task
        // type throws InvalidCastException here, before the query result is awaited.
        var task = (Task<object?>)GetFirstResultAsync(modelType, builder);

        return await task;
    }
}
