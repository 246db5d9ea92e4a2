/*
 * Read-only link from one object to another, with its mappings held as a single string and a
 * primary flag.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;

public interface IShopObjectRelation
{
    string Object { get; }
    string RelatedTo { get; }
    string Mappings { get; }
    bool IsPrimary { get; }
}
