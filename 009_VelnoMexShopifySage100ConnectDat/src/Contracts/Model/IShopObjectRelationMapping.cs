/*
 * Pairs a column of the object with a column of a named related model.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;

public interface IShopObjectRelationMapping
{
    string RelatedToModelName { get; set; }
    string ObjectColumn { get; set; }
    string RelatedToColumn { get; set; }
}
