/*
 * Pairs one column on the object with a column on the related object.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;

public interface IShopObjectApprovalRelationMapping
{
    string ObjectColumn { get; set; }
    string RelatedToColumn { get; set; }
}
