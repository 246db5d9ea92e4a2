/*
 * Declares a lookup of short shop ids by root model name and primary key, plus a per-shop
 * operation that takes a target key and a template key.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;

namespace VelnoMex.Shopify.Sage100Connect.Model.ObjectCreation.Contracts.ApprovalManagement;

internal interface IApprovalSource
{
    Task<short[]> GetApprovedShopIdsAsync(string rootModelName, ErpPrimaryKey erpPrimaryKey);
    Task ApproveLikeAsync(string rootModelName, short shopId, ErpPrimaryKey target, ErpPrimaryKey template);
}
