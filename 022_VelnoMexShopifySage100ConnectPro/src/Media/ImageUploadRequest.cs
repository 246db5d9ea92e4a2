/*
 * Builds an upload request from one image file, keeping the full original path as the source and
 * passing a short file name, alt text and type as upload metadata.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer.Models;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.File;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Media;

/// <summary>
/// A normalized, internal upload request. Built from one <see cref="ImageFile"/>.
/// </summary>
internal sealed record ImageUploadRequest
(
    /// <summary>
    /// Position of the source file within the product's image list.
    /// </summary>
    int Index,

    /// <summary>
    /// The original path/URL string of the image file.
    /// </summary>
    string Source,

    /// <summary>
    /// Presentational metadata for the file.
    /// </summary>
    FileUploadInfo Info
)
{
    /// <summary>
    /// The index is stored as given, so the caller sets the position numbering.
    /// </summary>
    public static ImageUploadRequest From(int index, ImageFile imageFile)
    {
        // Path.GetFileName drops everything up to the last separator, so "images/red/shirt.jpg"
        // becomes "shirt.jpg"; a path ending in a separator gives an empty name.
        var filename = Path.GetFileName(imageFile.FileName);

        // If that name is blank, the full original string becomes the upload file path instead.
        return new ImageUploadRequest
        (
            Index: index,
            Source: imageFile.FileName,
            Info: new FileUploadInfo
            (
                FileName: string.IsNullOrWhiteSpace(filename) ? imageFile.FileName : filename,
                Title: imageFile.Alt,
                MimeType: imageFile.MimeType
            )
        );
    }
}
