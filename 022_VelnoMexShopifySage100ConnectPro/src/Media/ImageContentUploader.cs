using System.Threading.Tasks;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Media;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Media;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Shopify.Bulk.Response;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Media;

/// <summary>
/// Uploads one image file into the staged upload target Shopify provides, resolving
/// the binary content through the given preparation.
/// </summary>
internal class ImageContentUploader
{
    private readonly IBulkFileClient _bulkFileClient;
    private readonly ILogger<ImageContentUploader> _logger;
    private readonly ImageLimitOptions _limits;

    public ImageContentUploader(
        IBulkFileClient bulkFileClient,
        ILogger<ImageContentUploader> logger,
        IOptions<ImageLimitOptions> limits)
    {
        _bulkFileClient = bulkFileClient;
        _logger = logger;
        _limits = limits.Value;
    }

    /// <summary>
    /// Resolves the content of the image source and uploads it to the staged upload
    /// target. Every condition that prevents the upload but does not fail the batch — a missing
    /// upload target, a file that is not accessible, a file beyond the Shopify limits, a failed
    /// upload — is reported through the logger and returns <see langword="false"/>, so the
    /// remaining images continue.
    /// </summary>
    public async Task<bool> IsContentUploadedAsync(
        IArticleImagePreparation preparation,
        short shopId,
        IStagedUploadTarget target,
        string source,
        string mimeType)
    {
        if (string.IsNullOrWhiteSpace(target.Url) || string.IsNullOrWhiteSpace(target.ResourceUrl))
        {
            _logger.LogError(
                "Shopify returned no usable upload target for '{Source}' (mime type '{MimeType}'): url is '{Url}', resourceUrl is '{ResourceUrl}'. The image is skipped, the rest of the batch continues.",
                source,
                mimeType,
                target.Url,
                target.ResourceUrl);

            return false;
        }

        await using Stream? content = await preparation.OpenReadAsync(shopId, source);

        if (content is null)
        {
            _logger.LogWarning(
                "The content of image '{Source}' was not obtainable via '{Preparation}'. The image is skipped and its change request goes through the retry policy; the rest of the batch continues.", source, preparation.Name);

            return false;
        }

        if (await IsBeyondLimitsAsync(content, source))
        {
            return false;
        }

        try
        {
            return await _bulkFileClient.UploadImageFileAsync(target, content, mimeType);
        }
        catch (Exception exception)
        {
            _logger.LogError(
                exception,
                "Unable to upload the content of image '{Source}'. The image is skipped, the rest of the batch continues.", source);

            return false;
        }
    }

    /// <summary>
    /// Checks the content against the Shopify file limits from its actual length and image header.
    /// A seekable stream is reset afterwards so the upload reads it from the beginning.
    /// </summary>
    private async Task<bool> IsBeyondLimitsAsync(Stream content, string source)
    {
        if (!content.CanSeek)
        {
            _logger.LogDebug(
                "The content of '{Source}' cannot be rewound, so the Shopify limits are not checked locally.",
                source);

            return false;
        }

        long length = content.Length;
        ImageDimensions? dimensions = await ImageHeaderReader.ReadAsync(content);
        content.Position = 0;

        string? violation = ShopifyImageLimits.FindViolation(dimensions, length, _limits);

        if (violation is null)
        {
            return false;
        }

        _logger.LogError(
            "Image '{Source}' is not transferable: {Violation} The image is skipped, the rest of the batch continues.",
            source,
            violation);

        return true;
    }
}
