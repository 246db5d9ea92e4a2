/*
 * Reads one shop's ERP data by primary key. The data comes either from a named view, into a
 * generic or a runtime-given type, or as IErpEntity models, singly or as an array. The
 * single-result reads may return null.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Erp;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;

public interface IViewDataContext
{
    Task<TModel?> GetDataAsync<TModel>(short shopId, string viewName, ErpPrimaryKey erpPrimaryKey) where TModel : class;
    Task<object?> GetDataAsync(short shopId, Type modelType, string viewName, ErpPrimaryKey erpPrimaryKey);
    Task<TModel[]> GetModelsAsync<TModel>(short shopId, ErpPrimaryKey erpPrimaryKey) where TModel : class, IErpEntity;
    Task<TModel?> GetModelAsync<TModel>(short shopId, ErpPrimaryKey erpPrimaryKey) where TModel : class, IErpEntity;
}
