/*
 * One metafield row for an article, naming its owner, metafield namespace, key and string value.
 */
namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Metafield;

public interface IMetafieldRow
{
    string ArticleNumber { get; }
    /// <summary>
    /// An int kept under its own name, alongside the short ShopId.
    /// </summary>
    int Mandant { get; }
    short ShopId { get; }
    
    string OwnerId { get; }
    string OwnerDescription { get; }

    string Namespace { get; }
    string MetafieldKey { get; }
    
    string Value { get; }
}
