/*
 * Contract for the file transfers around bulk work. It uploads JSONL variables or an image stream
 * to a staged upload target, reporting success as a flag, and it downloads a bulk result as a
 * string.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Shopify.Bulk.Response;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;

public interface IBulkFileClient
{
    Task<bool> UploadBulkVariablesAsync(IStagedUploadTarget uploadTarget, string jsonL);

    Task<string> DownloadBulkResultAsync(string url);

    Task<bool> UploadImageFileAsync(IStagedUploadTarget uploadTarget, Stream content, string contentType);
}
