/*
 * Updates files from an array of ImageFile models and returns the resulting update container.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer.Models;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Files;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;

public interface IImageFileClient : IBaseClient
{
    Task<UpdateFilesContainerDto> UpdateFilesAsync(ImageFile[] imageFiles, CancellationToken cancellationToken = default);
}
