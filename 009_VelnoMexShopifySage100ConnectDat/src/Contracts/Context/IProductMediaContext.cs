/*
 * Covers product images: the image update queue, media keys for a primary key, and article-image
 * preparation for one or many Shopify ids.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;

public interface IProductMediaContext
{
    Task ProcessImageUpdateQueueAsync();
    Task<ErpPrimaryKey[]> GetPossibleProductMediaAsync(PrimaryKey primaryKey);
   Task PrepareArticleImagesAsync(short shopId, string shopifyId);
   Task PrepareArticlesImagesAsync(short shopId, string[] shopifyIds);
}
