/*
 * A positional record holding a file's name, title and MIME type for upload.
 */
namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.File;

public record FileUploadInfo(string FileName, string Title, string MimeType);
