/*
 * Maps a model and its root model, per Mandant and shop, to a table and column, with a list of
 * column pairings to related objects.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;

public interface IShopObjectApprovalMapping
{
    string ModelName { get; set; }
    string RootModelName { get; set; }
    short Mandant { get; set; }
    short ShopId { get; set; }
    string Table { get; set; }
    string Column { get; set; }
    
    List<IShopObjectApprovalRelationMapping> RelationMappings { get; set; }  
}
