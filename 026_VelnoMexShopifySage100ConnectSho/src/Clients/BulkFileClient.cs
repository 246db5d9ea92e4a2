/*
 * Moves the files around bulk operations and staged uploads over plain HTTP instead of GraphQL. It
 * posts a JSONL variables file as a multipart form to a staged upload target, PUTs image bytes to
 * a staged target, and GETs the result file of a bulk operation. Both uploads use the "upload"
 * named client from the factory, while the download uses the default client. An unparsable URL
 * throws UriFormatException before any request is sent. Request failures are caught and logged
 * together with whatever response body was received, and the methods return false or null instead
 * of throwing.
 */
using System.Net.Http.Headers;
using System.Text;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Shopify.Bulk.Response;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Clients;

internal class BulkFileClient : IBulkFileClient
{
    private readonly ILogger<BulkFileClient> _logger;
    private readonly IHttpClientFactory _httpClientFactory;

    public BulkFileClient(ILogger<BulkFileClient> logger, IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
        _logger = logger;
    }

    /// <summary>
    /// Returns true only when the POST got a success status. The JSONL text goes in as the "file"
    /// part, added after the target's parameters, which become plain form fields.
    /// </summary>
    public async Task<bool> UploadBulkVariablesAsync(IStagedUploadTarget uploadTarget, string jsonL)
    {
        //https://shopify.dev/docs/api/admin-graphql/2021-01/mutations/stagedUploadsCreate#example-upload-file-with-mutation-response
        if (!Uri.TryCreate(uploadTarget.Url, UriKind.Absolute, out var url))
            throw new UriFormatException($"Unable to parse '{uploadTarget.Url}' as URI!");

        // The text is buffered in memory so StreamContent has a stream to send.
        using var jsonStream = new MemoryStream();
        await using var streamWriter = new StreamWriter(jsonStream);

        await streamWriter.WriteAsync(jsonL);
        // Flushing pushes the writer's buffered characters into jsonStream. Resetting Position to
        // 0 is needed because StreamContent reads from the current position, so without it the
        // file part would be empty.
        await streamWriter.FlushAsync();
        jsonStream.Position = 0;

        using var multiForm = new MultipartFormDataContent();
        {
            using var fileContent = new StreamContent(jsonStream);

            // A null Parameters list is treated as empty, so only the file part is sent.
            foreach (var parameter in uploadTarget.Parameters ?? Array.Empty<IStagedUploadParameter>())
                multiForm.Add(new StringContent(parameter.Value, Encoding.Default), parameter.Name);
            //https://shopify.dev/docs/api/admin-graphql/2021-07/mutations/stagedUploadsCreate#example-upload-bulk-mutation-variables-with-mutation-response

            multiForm.Add(fileContent, "file");

            // The response is declared outside the try so the catch can read the body of a
            // non-success reply. If PostAsync itself throws, it stays null and the log shows
            // "n.a." as the error.
            HttpResponseMessage? response = null;
            try
            {
                response = await _httpClientFactory.CreateClient("upload").PostAsync(url, multiForm);
                response.EnsureSuccessStatusCode();
            }
            catch (Exception e)
            {
                string? responseString = null;
                if (response?.Content != null)
                    responseString = await response.Content.ReadAsStringAsync();

                var builder = new StringBuilder();
                // The full JSONL payload is logged so the rejected variables can be inspected.
                builder
                    .AppendLine($"Error while uploading bulk operation variables to '{uploadTarget.Url}'!")
                    .AppendLine($"Error: '{responseString ?? "n.a."}'")
                    .AppendLine($"JSONL: {jsonL}");

                _logger.LogError(e, builder.ToString());
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Sends the stream as the raw PUT body, and the target's parameters go out as request headers
    /// rather than form fields. contentType is only written into the error log. Returns false on
    /// any failed request or non-success status.
    /// </summary>
    public async Task<bool> UploadImageFileAsync(IStagedUploadTarget uploadTarget, Stream content, string contentType)
    {
        //https://community.shopify.com/c/shopify-apis-and-sdks/image-uploads-via-staged-uploads-usng-stagedresourceurl-results-in/m-p/3657062#M51902

        if (!Uri.TryCreate(uploadTarget.Url, UriKind.Absolute, out var url))
            throw new UriFormatException($"Unable to parse '{uploadTarget.Url}' as URI!");

        using var fileContent = new StreamContent(content);
        using var request = new HttpRequestMessage(HttpMethod.Put, uploadTarget.Url);
        request.Content = fileContent;

        foreach (var parameter in uploadTarget.Parameters ?? Array.Empty<IStagedUploadParameter>())
            request.Headers.Add(parameter.Name, parameter.Value);

        HttpResponseMessage? uploadResponse = null;
        try
        {
            var uploadClient = _httpClientFactory.CreateClient("upload");
            uploadResponse = await uploadClient.SendAsync(request);
            uploadResponse.EnsureSuccessStatusCode();
        }
        catch (Exception e)
        {
            string? responseString = null;
            if (uploadResponse?.Content != null)
                responseString = await uploadResponse.Content.ReadAsStringAsync();

            var builder = new StringBuilder();
            builder
                .AppendLine($"Error while uploading image content to '{uploadTarget.Url}'!")
                .AppendLine($"Error: '{responseString ?? "n.a."}'")
                .AppendLine($"Content type: {contentType}");

            _logger.LogError(e, builder.ToString());
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns the whole body as a string, or null when the request fails or the status is not a
    /// success.
    /// </summary>
    public async Task<string?> DownloadBulkResultAsync(string url)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
            throw new UriFormatException($"Unable to parse '{url}' as URI!");

        string? responseString = null;
        HttpResponseMessage? downloadResponse = null;

        var req = _httpClientFactory.CreateClient();
        try
        {
            downloadResponse = await req.GetAsync(uri);

            // The body is read before EnsureSuccessStatusCode, so an error reply's text is already
            // in responseString when the catch logs it.
            responseString = await downloadResponse.Content.ReadAsStringAsync();
            downloadResponse.EnsureSuccessStatusCode();

            return responseString;
        }
        catch (Exception e)
        {
            var builder = new StringBuilder();
            builder
                .AppendLine($"Error while downloading bulk operation results from '{url}'!")
                .AppendLine($"Error: '{responseString ?? "n.a."}'")
                .AppendLine($"Request: {downloadResponse}");

            _logger.LogError(e, builder.ToString());
            return null;
        }
    }
}
