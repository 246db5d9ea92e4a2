/*
 * Reads every shop object approval mapping in one call, with no model or shop filter.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;

public interface IShopObjectApprovalMappingContext
{
    Task<IShopObjectApprovalMapping[]> GetObjectApprovalMappings();
}
