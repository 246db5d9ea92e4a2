/*
 * Client contract for staging and creating files. It requests staged upload targets, either for
 * one named file or for several images described by FileUploadInfo. It creates files from
 * CreateFileInfo entries, and it reads the creation statuses for a set of file ids. It also reads
 * a bulk operation's status by id, the same call that IBaseBulkClient offers.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.File;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Files;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;

public interface IFileUploadClient : IBaseClient
{
    Task<StagedUploadDto> CreateStagedUploadAsync(string fileName, CancellationToken cancellationToken);

    Task<StagedUploadDto> CreateImagesUploadAsync(FileUploadInfo[] fileUploadInfos, CancellationToken cancellationToken = default);

    Task<FileCreationStatuses> GetFilesStatusesAsync(string[] fileIds, CancellationToken cancellationToken = default);

    Task<BulkStatusDto> GetBulkStatusByIdAsync(string bulkId, CancellationToken cancellationToken = default);

    Task<FilesCreateDto> CreateFilesAsync(
        CreateFileInfo[] fileCreateInfo,
        CancellationToken cancellationToken = default);
}
