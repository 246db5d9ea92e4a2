/*
 * Processes image changes and returns the image file keys relevant to a product's ERP primary key.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;

using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;

public interface IImageFileContext
{
    Task ProcessImageChangesAsync();
    Task<ErpPrimaryKey[]> GetProductRelevantImageFilesAsync(ErpPrimaryKey erpPrimaryKey);
}
