/*
 * Declares reading and setting of a boolean status addressed by table, column, model name and ERP
 * primary key; the setter takes no value to set.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;

namespace VelnoMex.Shopify.Sage100Connect.Model.ObjectCreation.Contracts.DataContext;

internal interface IShopObjectApprovalContext
{
    Task<bool> GetApprovalStatusAsync(string tableName, string columnName, string modelName, ErpPrimaryKey primaryKey);
    Task SetApprovalStatusAsync(string tableName, string columnName, string modelName, ErpPrimaryKey primaryKey);
}
